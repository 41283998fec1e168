/*
 * Stores a text setting in the player prefs as is; the base class only loads it when the key
 * exists and otherwise uses its default.
 */
using UnityEngine;

namespace Peldedex.UserSettings
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Settings/String Setting")]
    public class StringScriptableEvent : SettingsScriptableEvent<string>
    {
        protected override string LoadValue(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        protected override void SaveValue(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }
    }
}
