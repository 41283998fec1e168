/*
 * Singleton that turns the Steam overlay's activation callback into OnOverlayOpened and
 * OnOverlayClosed events. Start registers the callback only when Steam is running and once
 * SteamManager reports itself initialized. OnDestroy clears the instance and disposes the
 * callback.
 */
using System.Collections;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

public class PauseOnOverlayOpened : MonoBehaviour
{
    public static PauseOnOverlayOpened Instance {get; private set;}
    
    public UnityAction OnOverlayOpened;
    public UnityAction OnOverlayClosed;

    private Callback<GameOverlayActivated_t> _gameOverlayActivated;

    private void Awake()
    {
        if (Instance != null)
        {
            // Removes only this duplicate component, so the first instance stays the singleton.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        _gameOverlayActivated?.Dispose();
    }

    private IEnumerator Start()
    {
        if (!SteamAPI.IsSteamRunning())
            yield break;

        yield return new WaitUntil(() => SteamManager.Initialized);
        _gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t callback)
    {
        // Steam reports the overlay state as a byte, where 1 means the overlay is shown.
        if (callback.m_bActive == 1)
        {
            OnOverlayOpened?.Invoke();
        }
        else
        {
            OnOverlayClosed?.Invoke();
        }
    }
}
