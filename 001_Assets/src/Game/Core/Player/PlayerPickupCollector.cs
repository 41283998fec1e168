/*
 * Collects drops that touch this object's 2D trigger and routes each one by its drop type. It
 * needs the hero's XP controller and health. These are read in Start if the hero already exists,
 * otherwise when the game's pre-start event fires, and every drop is ignored until then. Most drop
 * types only call TryPickup, which leaves the effect to the pickup itself. EXP, Magnet and
 * Treasure also act on the XP controller or the spawner and call Cleanup themselves.
 */
using FMODUnity;
using Peldedex;
using UnityEngine;

public class PlayerPickupCollector : MonoBehaviour
{
    [Header("Pickup")]
    [SerializeField]
    protected LayerMask _pickupLayer = 10;

    protected HeroXPController _xpController;
    protected Health _heroHealth;

    protected const float PERCENT_MODIFICATION = 0.01f;

    protected virtual void Start()
    {
        if (Hero.Instance != null)
        {
            _xpController = Hero.Instance.HeroXPController;
            _heroHealth = Hero.Instance.HeroHealth;
        }
        else if (GameDataTouchpoint.Instance != null)
        {
            // Subscribing covers scenes where this collector starts before the hero exists;
            // OnDestroy removes the handler so the singleton stops calling a destroyed collector.
            GameDataTouchpoint.Instance.OnPreStartGame += PreStartGame;
        }
    }

    private void PreStartGame()
    {
        if (Hero.Instance != null)
        {
            _xpController = Hero.Instance.HeroXPController;
            _heroHealth = Hero.Instance.HeroHealth;
        }
    }

    private void OnDestroy()
    {
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreStartGame;
        }
    }

    protected virtual IAmPickup CanCollectDrop(Collider2D collision)
    {
        // The layer test shifts 1 by the layer index and masks it; layer 3 gives 8, which passes
        // only when bit 3 is set in _pickupLayer.
        if (((1 << collision.gameObject.layer) & _pickupLayer) != 0 && _heroHealth != null && _xpController != null && collision.gameObject.TryGetComponent(out IAmPickup interactable))
        {
            return interactable;
        }
        return null;
    }

    /// <summary>
    /// Stay calls repeat the enter logic on every physics step while the colliders overlap. A
    /// pickup refused earlier, such as a chest during a level-up, is retried without the player
    /// leaving and re-entering.
    /// </summary>
    protected virtual void OnTriggerStay2D(Collider2D collider) => OnTriggerEnter2D(collider);

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        IAmPickup interactable = CanCollectDrop(collision);

        if (interactable != null)
        {
            switch (interactable.GetDropType())
            {
                case EDropType.EXP:
                    bool success = interactable.TryPickup();

                    // XP is added and the pickup cleaned up only when TryPickup succeeded and no
                    // chest is being opened.
                    if (success && !_xpController.IsTreasureChesting)
                    {
                        // The cast requires every EXP pickup to also implement IIntPickup.
                        _xpController.UpdateExperience((interactable as IIntPickup).GetPickupValue());
                        interactable.Cleanup();
                    }

                    break;
                case EDropType.Health:
                    interactable.TryPickup();
                    break;
                case EDropType.HealthPercentage:
                    interactable.TryPickup();
                    break;
                case EDropType.BassExtract:
                    interactable.TryPickup();
                    break;
                case EDropType.RhythmPowder:
                    interactable.TryPickup();
                    break;
                case EDropType.ScreamEssence:
                    interactable.TryPickup();
                    break;
                case EDropType.ShreddingOil:
                    interactable.TryPickup();
                    break;
                case EDropType.Magnet:
                    if (interactable.TryPickup())
                    {
                        DropSpawner.Instance.AbsorbToTarget(transform);

                        StatisticsHelper.AddInt("MagnetPacksCollected", 1);

                        interactable.Cleanup();
                    }

                    break;
                case EDropType.None:
                    break;
                case EDropType.Treasure:
                    // The inner if has no braces but is the only body of the outer one. The stats
                    // and Cleanup therefore run only after a successful TryPickup while neither a
                    // level-up nor a chest is in progress.
                    TreasureChestDrop chest = interactable as TreasureChestDrop;
                    if (interactable.TryPickup())
                        if (!_xpController.IsLevelingUp && !_xpController.IsTreasureChesting)
                        {
                            if (chest != null)
                            {
                                // The flag is set before the event fires and the game pauses,
                                // which blocks further chests and EXP crediting until something
                                // clears it.
                                _xpController.IsTreasureChesting = true;
                                _xpController.OnTreasureAquired?.Invoke(chest.SelectContents());
                                PaceController.Instance.PauseGame(true);
                            }

                            StatisticsHelper.AddInt("ChestsCollected", 1);

                            interactable.Cleanup();
                        }

                    break;
                case EDropType.SetSmallHealthDrop:
                    interactable.TryPickup();
                    break;
                case EDropType.SetLargeHealthDrop:
                    interactable.TryPickup();
                    break;
                case EDropType.CurrencySmall:
                case EDropType.CurrencyMedium:
                case EDropType.CurrencyLarge:
                    interactable.TryPickup();
                    break;
                case EDropType.HealthLifeTime:
                    interactable.TryPickup();
                    break;
            }
        }
    }
}
