// Stand-in for I2 Localization (I2.Loc): LocalizedString, a term that reads as its translation in the current language.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public LocalizedString(string term) { mTerm = term; }

        public static implicit operator string(LocalizedString s) => s.ToString();
        public static implicit operator LocalizedString(string term) => new LocalizedString(term);

        /// <summary>The translation with the global parameters applied; null when the term is empty or not in the table.</summary>
        public override string ToString() => LocalizationManager.ApplyParams(LocalizationManager.GetTranslation(mTerm), null);
    }
}
