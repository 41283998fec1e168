/*
 * Maps each status type to its configuration asset and builds the runtime effect for a type on
 * request, choosing the effect class from the asset's concrete type. Callers also read per-type
 * durations from it. Infected targets register their summons here so the live count can be
 * queried. Unlike the other singletons it is not kept across scenes, and a duplicate removes only
 * this component, leaving its GameObject in place.
 */
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// Holds the configuration of every status effect and creates the <see cref="StatusEffect"/> instances applied to a
/// <see cref="Health"/>. Also keeps count of the summons spawned by infected targets.
/// </summary>
public class StatusCollection : MonoBehaviour
{
    public delegate void OnStatusEffectCreatedEvent(EStatusType statusType);
    public event OnStatusEffectCreatedEvent OnStatusEffectCreated;

    [SerializeField] private List<StatusEffectSco> _statusEffects = new List<StatusEffectSco>();

    private readonly Dictionary<EStatusType, StatusEffectSco> _statusEffectData = new Dictionary<EStatusType, StatusEffectSco>();
    private readonly List<Projectile> _infectedSummons = new List<Projectile>();

    public static StatusCollection Instance { get; private set; }

    /// <summary>The amount of summons spawned by infected targets that are still active.</summary>
    public int CurrentSummonCount
    {
        get
        {
            // Reading the count removes null or disabled entries, so the getter also shrinks the
            // list. With three tracked summons, one null and one disabled, it returns 1 and keeps
            // one entry.
            _infectedSummons.RemoveAll(static summon => summon == null || !summon.enabled);
            return _infectedSummons.Count;
        }
    }

    private void Awake()
    {
        if (Instance != null)
        {
            this.PostWarning("StatusCollection instance already existed, self destructing this script.");
            Destroy(this);
            return;
        }

        Instance = this;

        // If two assets share a status type, the later one in the list wins.
        foreach (StatusEffectSco statusEffect in _statusEffects)
        {
            _statusEffectData[statusEffect.StatusType] = statusEffect;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public StatusEffect CreateStatusEffect(EStatusType statusType, int stacks, float resistance)
    {
        if (!_statusEffectData.TryGetValue(statusType, out StatusEffectSco data))
        {
            this.PostError($"No status effect data found for {statusType}.");
            return null;
        }

        // Type patterns are tested in order, so a config class that derives from another listed
        // one must sit above it. Stacks and resistance reach only the constructors that take them;
        // infected and frozen use neither.
        StatusEffect effect = data switch
        {
            PoisonStatusEffectSco poisonData => new PoisonStatus(poisonData, resistance),
            InfectedStatusEffectSco infectedData => new InfectedStatus(infectedData),
            FrozenStatusEffectSco frozenData => new FrozenStatus(frozenData),
            DodgeStatusEffectSco dodgeData => new DodgeStatus(stacks, dodgeData),
            SlowStatusEffectSco slowData => new SlowStatus(slowData, stacks, resistance),
            VulnerableStatusEffectSco vulnerableData => new VulnerableStatus(vulnerableData, stacks, resistance),
            DevilrusStatusEffectSco devilrusData => new DevilrusStatus(devilrusData, stacks, resistance),
            MidasTouchStatusEffectSco midasTouchData => new MidasTouchStatus(midasTouchData, resistance),
            _ => null
        };

        if (effect == null)
        {
            this.PostError($"The data of {statusType} ({data.name}) does not describe a known status effect.");
            return null;
        }

        // Listeners hear only about effects that were actually built; both failure paths return
        // null without raising the event.
        OnStatusEffectCreated?.Invoke(statusType);
        return effect;
    }

    public BeatSecondVariable GetStatusDuration(EStatusType statusType)
    {
        // An unknown type yields a zero duration instead of an error.
        return _statusEffectData.TryGetValue(statusType, out StatusEffectSco data) ? data.Duration : new BeatSecondVariable(0f);
    }

    /// <summary>Tracks a summon spawned by an infected target, counting towards <see cref="CurrentSummonCount"/> until it is soft destroyed.</summary>
    public void OnInfectedSpawned(Projectile summon)
    {
        // The check stops one summon from counting twice; entries leave the list only when the
        // count is read.
        if (!_infectedSummons.Contains(summon))
        {
            _infectedSummons.Add(summon);
        }
    }
}
