/*
 * Makes an enemy's aura deal periodic contact damage, and optionally life steal, using the enemy's
 * character stats. Awake caches the enemy's health, adds the Damage stat buff into the shared
 * damage data and subscribes to stat changes so that buff stays current. Each DoUpdate call may
 * hit the given damageable once the latency window has passed. A single timestamp gates every
 * target, so the cooldown is shared across the whole aura rather than kept per target.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using Random = UnityEngine.Random;

public class AuraEnemy : Aura
{
    [Header("Enemy Parameters")]
    [SerializeField]
    private CharacterStats _characterStats;

    [SerializeField] 
    private float latency;

    /// <summary>
    /// Time of the last landed hit. Starting at 0, the first hit can land once Time.time exceeds
    /// latency.
    /// </summary>
    private float _lastDamageTime;

    public delegate void OnEnemyAttackEvent();
    public event OnEnemyAttackEvent OnEnemyAttack;
    
    private float _damageBuff;

    private float _lifeSteal;
    
    private EnemyHealth _linkedHealth;
    
    private const float ONE_PERCENT_CONVERSION = 0.01f;

    /// <summary>
    /// Awake runs before any DoUpdate, so the damage data already includes the buff when the first
    /// hit lands.
    /// </summary>
    private void Awake()
    {
        _linkedHealth = _characterStats.GetComponent<EnemyHealth>();
        
        _characterStats.OnStatChanged += OnStatChanged;

        _damageBuff = _characterStats.GetBuffedStat(ECharacterStatType.Damage).GetAmount();

        // Life steal is read only here. OnStatChanged reacts to Damage changes alone, so later
        // LifeSteal changes leave this value as it is.
        _lifeSteal = _characterStats.GetBuffedStat(ECharacterStatType.LifeSteal).GetAmount();
        
        _damageData.PhysicalDamage += _damageBuff;

        if(_origin != null)
        {
            _damageData.Origin = _origin;
        }
        else
        {
            _origin = gameObject;
        }
    }

    private void OnDestroy()
    {
        _characterStats.OnStatChanged -= OnStatChanged;
    }

    /// <summary>
    /// Swaps the old buff for the new one instead of adding again, so the buff is never counted
    /// twice. For example, base 10 with buff 3 gives 13; if the buff becomes 5, the result is 13 -
    /// 3 + 5 = 18.
    /// </summary>
    protected virtual void OnStatChanged(ECharacterStatType type)
    {
        if(type != ECharacterStatType.Damage)
            return;
        
        _damageData.PhysicalDamage -= _damageBuff;

        _damageBuff = _characterStats.GetBuffedStat(ECharacterStatType.Damage).GetAmount();
        
        _damageData.PhysicalDamage += _damageBuff;
    }

    protected override void DoUpdate(IDamageable damageable, Collider2D collider)
    {
        base.DoUpdate(damageable, collider);
        
        // Skips other enemies. The timestamp is set only after a hit lands, so targets filtered
        // out here do not restart the cooldown.
        if(Time.time > _lastDamageTime + latency && damageable.Type != DamageableType.enemy)
        {
            OnPreHit?.Invoke(collider.ClosestPoint(transform.position));
            
            float damageAmount = damageable.TakeDamage(_damageData);
            
            if(_linkedHealth != null && _lifeSteal > 0f)
            {
                // The stat is a percentage. 20 damage dealt with a LifeSteal of 15 heals 20 × 15 ×
                // 0.01 = 3.
                float healAmount = damageAmount * _lifeSteal * ONE_PERCENT_CONVERSION;

                if(healAmount > 0f)
                {
                    _linkedHealth.DoHeal(healAmount);
                }
            }
            
            OnHit?.Invoke(damageAmount);
            
            _lastDamageTime = Time.time;

            OnEnemyAttack?.Invoke();
        }
    }
}
