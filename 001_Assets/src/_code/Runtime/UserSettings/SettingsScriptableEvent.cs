using UnityEngine;

namespace Peldedex.UserSettings
{
    /// <summary>
    /// A user setting kept in the player prefs. Listeners hear a new value before it replaces the current one,
    /// so they can still read the value it replaces.
    /// </summary>
    public abstract class SettingsScriptableEvent<T> : ScriptableObject
    {
        public delegate void OnSettingUpdatedEvent(T newValue);
        public event OnSettingUpdatedEvent OnSettingUpdated;

        [SerializeField] private string _settingKey = "";
        [SerializeField] private T _defaultValue;

        private T _currentValue;
        private bool _isLoaded;

        private string SettingKey => string.IsNullOrEmpty(_settingKey) ? name : _settingKey;

        public T CurrentValue
        {
            get
            {
                if (!_isLoaded)
                {
                    _currentValue = PlayerPrefs.HasKey(SettingKey) ? LoadValue(SettingKey) : _defaultValue;
                    _isLoaded = true;
                }

                return _currentValue;
            }
            set
            {
                OnSettingUpdated?.Invoke(value);

                _currentValue = value;
                _isLoaded = true;
                SaveValue(SettingKey, value);
            }
        }

        protected abstract T LoadValue(string key);
        protected abstract void SaveValue(string key, T value);
    }
}
