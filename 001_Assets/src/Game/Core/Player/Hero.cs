using I2.Loc;
using UnityEngine;

/// <summary>
/// Facade of the player character, gives access to its components
/// </summary>
public class Hero : MonoBehaviour
{
    [SerializeField]
    private LocalizedString _characterName;

    public static Hero Instance { get; private set; }

    public HeroHealth HeroHealth { get; private set; }
    public HeroMovement HeroMovement { get; private set; }
    public HeroXPController HeroXPController { get; private set; }
    public PlayerSkills PlayerSkills { get; private set; }
    public PlayerCharacterStats PlayerStats { get; private set; }
    public PlayerAnimation PlayerAnimation { get; private set; }

    public LocalizedString CharacterName => _characterName;

    private void Awake()
    {
        // The newest hero takes over, a swapped out character is destroyed at the end of the frame
        Instance = this;

        HeroHealth = GetComponent<HeroHealth>();
        HeroMovement = GetComponent<HeroMovement>();
        PlayerSkills = GetComponent<PlayerSkills>();
        PlayerStats = GetComponent<PlayerCharacterStats>();
        HeroXPController = GetComponentInChildren<HeroXPController>();
        PlayerAnimation = GetComponentInChildren<PlayerAnimation>();

        HeroHealth.OnDeath += OnDeath;
    }

    private void OnDestroy()
    {
        HeroHealth.OnDeath -= OnDeath;

        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnDeath(GameObject lastOrigin)
    {
        PlayerSkills.Kill();
        HeroXPController.Kill();
    }
}
