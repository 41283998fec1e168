/*
 * Defines the hit payload passed to damageables and the pooled base component that damage objects
 * extend. The base places the object from its context, reads lifetime, crit and status stats, and
 * counts the lifetime down each frame until it soft-destroys itself. Subclasses add their own hit
 * logic and call these methods through base. PrepareForUsage records the resting scale and parent
 * and disables the component. Initialize enables it, and SoftDestroy restores the recorded scale
 * and parent and disables it again.
 */
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

[System.Serializable]
public struct DamageData
{
    public GameObject Origin;

    public Vector2 KnockbackDirection;
    public float KnockbackForce;

    public float CritChance;
    public float CritDamage;

    public float PhysicalDamage;

    public EStatusType StatusTypes;
    public int Stacks;
    
    /// <summary>
    /// Copies every field one by one. Any field added to the struct must also be added here.
    /// </summary>
    public DamageData(DamageData data)
    {
        PhysicalDamage = data.PhysicalDamage;
        CritChance = data.CritChance;
        CritDamage = data.CritDamage;
        Origin = data.Origin;
        KnockbackDirection = data.KnockbackDirection;
        KnockbackForce = data.KnockbackForce;
        StatusTypes = data.StatusTypes;
        Stacks = data.Stacks;
    }
}

public class Damage : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    protected LayerMask _enemyLayer = 0;

    [SerializeField]
    protected GameObject _origin;

    [SerializeField]
    protected ManuallyInitialized _manuallyInitialized;

    protected DamageData _damageData;

    /// <summary>
    /// Set when the object asks to be pooled. Subclasses check it to skip hits in the frame the
    /// lifetime runs out, and EarlyInitialize clears it.
    /// </summary>
    protected bool _destroying = false;

    protected Vector3 _initialScale = Vector3.zero;

    /// <summary>
    /// Counted in beats here and converted to seconds in Initialize before Update subtracts frame
    /// time from it.
    /// </summary>
    protected BeatSecondVariable _lifeTime = new BeatSecondVariable(0, isInBeats: true);

    public delegate void OnLifetimeEndedEvent();
    public OnLifetimeEndedEvent OnLifetimeEnded;

    public delegate void OnPreHitEvent(Vector2 position);
    public OnPreHitEvent OnPreHit;

    public delegate void OnHitEvent(float damageAmount);
    public OnHitEvent OnHit;

    private Transform _parent;

    public virtual void DestroyDamage()
    {
        _destroying = true;
        
        _manuallyInitialized.SoftDestroy();
    }

    protected virtual void Update()
    {
        // The lifetime is decremented before the check, so it expires in the first frame it
        // reaches zero or less.
        _lifeTime -= Time.deltaTime;

        if (_lifeTime <= 0)
        {
            OnLifetimeEnded?.Invoke();

            DestroyDamage();

            return;
        }
    }

    public virtual void EarlyInitialize(InitializationContext context)
    {
        _destroying = false;
        
        var initialization = context as DamageContext;

        if (initialization != null)
        {
            transform.SetPositionAndRotation(initialization.Position, initialization.Rotation);
            // The parent comes from the context, which is why PrepareForUsage saves the resting
            // parent for SoftDestroy to restore.
            transform.parent = initialization.Parent;
        }
    }

    public virtual void Initialize(InitializationContext context)
    {
        var initialization = context as DamageContext;

        if (initialization != null)
        {
            // Every stat below follows the same rule: the buffed linked stat plus the dynamic stat
            // when dynamic stats are present, and the linked stat alone otherwise.
            bool hasDynamicStats = initialization.DynamicStats != null;
            
            _lifeTime = new BeatSecondVariable((hasDynamicStats ? initialization.LinkedStats.GetBuffedStat(EWeaponStatType.Lifetime) + initialization.DynamicStats.GetStat(EWeaponStatType.Lifetime) : 
                initialization.LinkedStats.GetBuffedStat(EWeaponStatType.Lifetime)).GetAmount(), isInBeats: true);
            
            _lifeTime = _lifeTime.GetOtherUnit();

            _damageData.CritChance = (hasDynamicStats ? initialization.LinkedStats.GetBuffedStat(EWeaponStatType.CritChance) +
                                                    initialization.DynamicStats.GetStat(EWeaponStatType.CritChance) : 
                initialization.LinkedStats.GetBuffedStat(EWeaponStatType.CritChance)).GetAmount();
            
            _damageData.CritDamage = (hasDynamicStats ? initialization.LinkedStats.GetBuffedStat(EWeaponStatType.CritDamage) +
                                                        initialization.DynamicStats.GetStat(EWeaponStatType.CritDamage) : 
                initialization.LinkedStats.GetBuffedStat(EWeaponStatType.CritDamage)).GetAmount();
            
            // The cast truncates, so a combined 2.7 stacks becomes 2.
            _damageData.Stacks = (int)(hasDynamicStats ? initialization.LinkedStats.GetBuffedStat(EWeaponStatType.StatusStacks) +
                                    initialization.DynamicStats.GetStat(EWeaponStatType.StatusStacks) : 
                initialization.LinkedStats.GetBuffedStat(EWeaponStatType.StatusStacks)).GetAmount();
            
            // Status types are flags merged with bitwise OR rather than added. Linked 1 and
            // dynamic 4 give 5, both statuses.
            _damageData.StatusTypes = (EStatusType)(hasDynamicStats ? (int)initialization.LinkedStats.GetBuffedStat(EWeaponStatType.StatusTypes).GetAmount() | 
                                                        (int)initialization.DynamicStats.GetStat(EWeaponStatType.StatusTypes).GetAmount() : 
                (int)initialization.LinkedStats.GetBuffedStat(EWeaponStatType.StatusTypes).GetAmount());
        }
        
        // Falls back to this object when no origin was assigned, so the hit payload always has an
        // origin.
        if(_origin == null)
        {
            _damageData.Origin = gameObject;
        }
        else
        {
            _damageData.Origin = _origin;
        }

        enabled = true;
    }

    public virtual void LateInitialize(InitializationContext context)
    {
    }

    public virtual void PrepareForUsage()
    {
        // Vector3.zero is the not-yet-recorded marker, so the scale is captured only once, before
        // subclasses resize the object from Area.
        if(_initialScale == Vector3.zero)
        {
            _initialScale = transform.localScale;
        }

        _parent = transform.parent;
        
        enabled = false;
    }

    public virtual void SoftDestroy()
    {
        if(_initialScale != Vector3.zero)
        {
            transform.localScale = _initialScale;
        }
        
        transform.SetParent(_parent);
        
        // Uses a very large lifetime so the object cannot read as expired before the next
        // Initialize replaces the value.
        _lifeTime = new BeatSecondVariable(1e6f, isInBeats: true);

        enabled = false;
    }
}
