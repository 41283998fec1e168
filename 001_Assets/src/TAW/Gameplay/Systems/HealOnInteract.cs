/*
 * Fully heals the player whenever the required interactable on the same object is used. The health
 * reference is taken in Start if the hero exists, or otherwise when the game data signals
 * pre-start.
 */
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public class HealOnInteract : MonoBehaviour
{
    protected InteractableConstruction _linkedInteractable;
    protected Health _playerHealth;
    public const string LOCALIZATION_PARAMETER = "InteractableConstruction";
    public const string BUFF_LOCALIZATION_PARAMETER = "InteractableBuff";

    protected virtual void Awake()
    {
        _linkedInteractable = GetComponent<InteractableConstruction>();
        // Subscribed in Awake, but _playerHealth stays null until Start or PreStartGame sets it.
        _linkedInteractable.OnInteract += OnInteract;
    }

    private void Start()
    {
        if (Hero.Instance != null)
        {
            _playerHealth = Hero.Instance.HeroHealth;
        }
        else if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreStartGame;
        }
    }

    private void PreStartGame()
    {
        if (Hero.Instance != null)
        {
            _playerHealth = Hero.Instance.HeroHealth;
        }
    }

    protected void OnInteract(Vector2Int Position)
    {
        _playerHealth.FullHeal();
    }
}
