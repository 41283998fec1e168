/*
 * Applies the saved vsync, resolution and window mode at start, then pushes the four saved volumes
 * into FMOD global parameters. When a bank loader exists and its master banks are not loaded yet,
 * the volumes wait for them. The static volume and screen methods are public, so a single changed
 * setting can be applied the same way. Each volume is scaled from the setting's 0 to 100 onto the
 * range FMOD reports for its parameter.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Peldedex.UserSettings
{
    /// <summary>
    /// Applies the saved audio and screen settings at start, and turns setting values into FMOD volumes and screen changes.
    /// </summary>
    public class LoadAndApplySettings : MonoBehaviour
    {
        #region Definitions and Variables
        /// <summary>
        /// A float, so the division in SetVolume is not integer division: 75 / 100f is 0.75, where
        /// 75 / 100 would be 0.
        /// </summary>
        private const float MAX_VOLUME = 100f;
        /// <summary>
        /// These names must match global parameters in the FMOD banks, or SetVolume finds no
        /// description and skips them.
        /// </summary>
        private const string MASTER_VOLUME_PARAMETER = "MasterVolume";
        private const string MUSIC_VOLUME_PARAMETER = "MusicVolume";
        private const string EFFECTS_VOLUME_PARAMETER = "EffectsVolume";
        private const string UI_VOLUME_PARAMETER = "UIVolume";

        [Header("Audio Settings")]
        [SerializeField] private SettingsScriptableEvent<int> _masterVolume;
        [SerializeField] private SettingsScriptableEvent<int> _musicVolume;
        [SerializeField] private SettingsScriptableEvent<int> _effectsVolume;
        [SerializeField] private SettingsScriptableEvent<int> _UIVolume;

        [Header("Visual Settings")]
        [SerializeField] private SettingsScriptableEvent<bool> _vSync;
        [SerializeField] private SettingsScriptableEvent<int> _resolution;
        [SerializeField] private SettingsScriptableEvent<int> _windowMode;
        #endregion

        #region Unity Functions
        private void Start()
        {
            SetVsync(_vSync.CurrentValue);

            Vector2Int widthHeight = ResolutionSettingToWidthHeight(_resolution.CurrentValue);
            // The window mode setting stores a FullScreenMode value as its integer.
            SetResolutionAndWindowMode((FullScreenMode)_windowMode.CurrentValue, widthHeight.x, widthHeight.y);

            // Volumes are applied at once when there is no bank loader or its master banks are
            // ready; only otherwise does ApplyVolumes wait for OnMasterBanksLoaded.
            if (FMODAddressableBankLoader.Instance != null && !FMODAddressableBankLoader.Instance.AreMasterBanksLoaded)
            {
                FMODAddressableBankLoader.Instance.OnMasterBanksLoaded += ApplyVolumes;
            }
            else
            {
                ApplyVolumes();
            }
        }

        private void OnDestroy()
        {
            // Drops the subscription in case this object goes away before the banks finish
            // loading.
            if (FMODAddressableBankLoader.Instance != null)
            {
                FMODAddressableBankLoader.Instance.OnMasterBanksLoaded -= ApplyVolumes;
            }
        }
        #endregion

        #region Audio
        private void ApplyVolumes()
        {
            // ApplyVolumes unsubscribes itself, so it runs at most once per subscription.
            if (FMODAddressableBankLoader.Instance != null)
            {
                FMODAddressableBankLoader.Instance.OnMasterBanksLoaded -= ApplyVolumes;
            }

            OnMasterVolumeChanged(_masterVolume.CurrentValue);
            OnMusicVolumeChanged(_musicVolume.CurrentValue);
            OnEffectsVolumeChanged(_effectsVolume.CurrentValue);
            OnUIVolumeChanged(_UIVolume.CurrentValue);
        }

        public static void OnMasterVolumeChanged(int volume)
        {
            SetVolume(MASTER_VOLUME_PARAMETER, volume);
        }

        public static void OnMusicVolumeChanged(int volume)
        {
            SetVolume(MUSIC_VOLUME_PARAMETER, volume);
        }

        public static void OnEffectsVolumeChanged(int volume)
        {
            SetVolume(EFFECTS_VOLUME_PARAMETER, volume);
        }

        public static void OnUIVolumeChanged(int volume)
        {
            SetVolume(UI_VOLUME_PARAMETER, volume);
        }

        // Volumes are global FMOD parameters; the setting's 0..100 is mapped onto the parameter's range.
        private static void SetVolume(string parameterName, int volume)
        {
            if (RuntimeManager.StudioSystem.getParameterDescriptionByName(parameterName, out PARAMETER_DESCRIPTION description) != FMOD.RESULT.OK)
            {
                return;
            }

            // With a parameter from 0 to 1, a volume of 50 gives 0 + 0.5 × 1 = 0.5; values outside
            // 0 to 100 are not clamped here.
            float parameterValue = description.minimum + (volume / MAX_VOLUME) * (description.maximum - description.minimum);
            RuntimeManager.StudioSystem.setParameterByID(description.id, parameterValue);
        }
        #endregion

        #region Screen
        public static void SetVsync(bool isOn)
        {
            QualitySettings.vSyncCount = isOn ? 1 : 0;
        }

        /// <summary>Splits a resolution setting (width * <see cref="IntResolutionDropdownSetting.WIDTH_MODIFIER"/> + height).</summary>
        public static Vector2Int ResolutionSettingToWidthHeight(int resolution)
        {
            // Division gives the width and the remainder gives the height, which only round-trips
            // while the height stays below WIDTH_MODIFIER.
            return new Vector2Int(resolution / IntResolutionDropdownSetting.WIDTH_MODIFIER, resolution % IntResolutionDropdownSetting.WIDTH_MODIFIER);
        }

        public static void SetResolutionAndWindowMode(FullScreenMode windowMode, int width, int height)
        {
            Screen.SetResolution(width, height, windowMode);
        }
        #endregion
    }
}
