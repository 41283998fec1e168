/*
 * Base for components that react when the InteractableConstruction on the same object is used.
 * Awake hooks the abstract OnInteract handler to it, and Start finds the player's stats from the
 * hero or waits for the game's pre-start event. OnDestroy drops both subscriptions. Subclasses
 * supply the buff logic and the RemoveBuff coroutine.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public abstract class BuffOnInteract : SerializedMonoBehaviour
{
    protected InteractableConstruction _linkedInteractable;
    /// <summary>
    /// Null until a hero exists; it is set in Start, or on OnPreStartGame when no hero existed at
    /// Start.
    /// </summary>
    protected PlayerCharacterStats _playerStats;

    public const string LOCALIZATION_PARAMETER = "InteractableConstruction";
    public const string BUFF_LOCALIZATION_PARAMETER = "InteractableBuff";

    protected abstract IEnumerator RemoveBuff();

    protected virtual void Awake()
    {
        _linkedInteractable = GetComponent<InteractableConstruction>();
        _linkedInteractable.OnInteract += OnInteract;
    }

    protected virtual void Start()
    {
        if(Hero.Instance != null)
        {
            _playerStats = Hero.Instance.PlayerStats;
        }
        else if(GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreStartGame;
        }
    }

    private void PreStartGame()
    {
        if(Hero.Instance != null)
        {
            _playerStats = Hero.Instance.PlayerStats;
        }
    }

    /// <summary>
    /// Each unsubscribe is guarded because the interactable or the touchpoint may already be gone
    /// during teardown.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if(_linkedInteractable != null)
        {
            _linkedInteractable.OnInteract -= OnInteract;
        }

        if(GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreStartGame;
        }
    }

    protected abstract void OnInteract(Vector2Int Position);
}
