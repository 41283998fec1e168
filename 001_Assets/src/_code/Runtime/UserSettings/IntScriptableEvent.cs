/*
 * Stores an integer setting in the player prefs as is, for the base class to load lazily and save
 * on each change.
 */
using UnityEngine;

namespace Peldedex.UserSettings
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Settings/Int Setting")]
    public class IntScriptableEvent : SettingsScriptableEvent<int>
    {
        protected override int LoadValue(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        protected override void SaveValue(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }
    }
}
