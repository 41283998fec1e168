/*
 * Keeps the nearby health bar, the dash bar and the hero's health bar flag in step with the
 * ShowNearbyHUD setting. Start applies the current value and subscribes to setting updates, and
 * OnDestroy unsubscribes. If GameDataTouchpoint is missing at Start, nothing is applied or
 * subscribed.
 */
using UnityEngine;

public class ShowWorldSpaceHUDBySetting : MonoBehaviour
{
    [SerializeField] private GameObject _healthBar;
    [SerializeField] private GameObject _dashBar;

    private void Start()
    {
        if (GameDataTouchpoint.Instance != null)
        {
            // Apply initial state
            if (_healthBar != null)
            {
                _healthBar.SetActive(GameDataTouchpoint.Instance.ShowNearbyHUD);
            }


            if (Hero.Instance != null && Hero.Instance.HeroHealth != null)
            {
                Hero.Instance.HeroHealth.ShowHealthBar = GameDataTouchpoint.Instance.ShowNearbyHUD;
            }


            if (_dashBar != null)
            {
                _dashBar.SetActive(GameDataTouchpoint.Instance.ShowNearbyHUD);
            }


            // Subscribe to changes
            GameDataTouchpoint.Instance.ShowNearbyHUDEvent.OnSettingUpdated += OnSettingChanged;
        }
    }

    private void OnDestroy()
    {
        if (GameDataTouchpoint.Instance != null)
        {
            // Removing the handler keeps the setting event from calling back into a destroyed
            // component.
            GameDataTouchpoint.Instance.ShowNearbyHUDEvent.OnSettingUpdated -= OnSettingChanged;
        }
    }

    private void OnSettingChanged(bool show)
    {
        // Performs the same three updates as Start, using the new value; each target is skipped
        // when it is missing.
        if (_healthBar != null)
        {
            _healthBar.SetActive(show);
        }


        if (Hero.Instance != null && Hero.Instance.HeroHealth != null)
        {
            Hero.Instance.HeroHealth.ShowHealthBar = show;
        }


        if (_dashBar != null)
        {
            _dashBar.SetActive(show);
        }

    }
}
