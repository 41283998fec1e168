// Stand-in for I2 Localization (I2.Loc): the language tables (filled by the host), the current language, term lookup
// and {[NAME]} parameter substitution from the global LocalizationParamsManagers.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        internal static readonly List<string> Languages = new List<string>();
        internal static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();
        internal static readonly List<LocalizationParamsManager> GlobalParams = new List<LocalizationParamsManager>();
        internal static string _current;
        static readonly Regex Param = new Regex(@"\{\[(.*?)\]\}");

        static LocalizationManager() { StandIn.Engine.ResetHooks += () => GlobalParams.Clear(); }

        public static string CurrentLanguageCode => _current ?? (Languages.Count > 0 ? Languages[0] : null);
        public static List<string> GetAllLanguagesCode() => new List<string>(Languages);

        public static bool TryGetTranslation(string term, out string translation)
        {
            translation = null;
            var code = CurrentLanguageCode;
            return !string.IsNullOrEmpty(term) && code != null && Tables.TryGetValue(code, out var table) && table.TryGetValue(term, out translation);
        }

        public static string GetTranslation(string term) => TryGetTranslation(term, out var t) ? t : null;

        /// <summary>Replaces {[NAME]} with the value from the local manager first, then the global ones; unknown names stay.</summary>
        internal static string ApplyParams(string text, ILocalizationParamsManager local)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("{[") < 0) return text;
            return Param.Replace(text, m =>
            {
                string name = m.Groups[1].Value, value = local?.GetParameterValue(name);
                for (int i = GlobalParams.Count - 1; value == null && i >= 0; i--) value = GlobalParams[i].GetParameterValue(name);
                return value ?? m.Value;
            });
        }

        /// <summary>Refreshes every active Localize component (language or parameters changed).</summary>
        internal static void LocalizeAll()
        {
            foreach (var l in StandIn.Engine.LiveObjects().OfType<Localize>().ToArray())
                if (l && l.isActiveAndEnabled) l.OnLocalize(true);
        }
    }
}
