// Stand-in host API for I2 Localization: the host fills the language tables and chooses the current language.
using System.Collections.Generic;
using I2.Loc;

namespace StandIn
{
    public static class Localization
    {
        /// <summary>Adds (or replaces) a term's text in a language's table; the first language added is the default.</summary>
        public static void AddTerm(string language, string term, string text)
        {
            if (!LocalizationManager.Tables.TryGetValue(language, out var table))
            {
                LocalizationManager.Tables[language] = table = new Dictionary<string, string>();
                LocalizationManager.Languages.Add(language);
            }
            table[term] = text;
        }

        /// <summary>Forgets every table and the current language.</summary>
        public static void Clear()
        {
            LocalizationManager.Tables.Clear();
            LocalizationManager.Languages.Clear();
            LocalizationManager._current = null;
        }
    }
}
