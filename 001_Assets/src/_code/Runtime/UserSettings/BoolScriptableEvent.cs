/*
 * Stores a true/false setting in the player prefs as the integer 1 or 0; any nonzero stored
 * integer loads as true.
 */
using UnityEngine;

namespace Peldedex.UserSettings
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Settings/Bool Setting")]
    public class BoolScriptableEvent : SettingsScriptableEvent<bool>
    {
        protected override bool LoadValue(string key)
        {
            return PlayerPrefs.GetInt(key) != 0;
        }

        protected override void SaveValue(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }
    }
}
