/*
 * When a boss fight is activated, hands the serialized poolable reference to EnemySpawner's
 * respawn list. The handler is subscribed in Initialize and removed in both SoftDestroy and
 * OnDestroy.
 */
using UnityEngine;
using Peldedex.Logs;

public class RespawnPostBoss : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private PoolableObjectReference _objectToRespawn;

    private void OnDestroy()
    {
        if (BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated -= AddToRespawn;
        }
    }

    /// <summary>
    /// The boss index is ignored, and each activation adds another entry.
    /// </summary>
    private void AddToRespawn(int bossIndex)
    {
        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.AddToRespawn(_objectToRespawn);
        }
    }
    #region IUseManualInitialization Functions

    public void EarlyInitialize(InitializationContext context)
    {
    }

    public void Initialize(InitializationContext context)
    {
        if(BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated += AddToRespawn;
        }
        else
        {
            Log.PostWarning("Tried to setup respawn without bossfight, removing the script.");
            // Only this component is removed, not its GameObject.
            Destroy(this);
        }
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
    }

    /// <summary>
    /// Detaching here stops a pooled object from queuing respawns while it is unused; the next
    /// Initialize subscribes again.
    /// </summary>
    public void SoftDestroy()
    {
        if (BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated -= AddToRespawn;
        }
    }

    #endregion
}
