/*
 * Hits back when the hero takes damage. If the source has EnemyHealth, lies within MELEE_DISTANCE
 * of this object and the ActivationChance percentage roll succeeds, it deals the Damage and
 * Knockback stats to that enemy and adds the damage done to a per-run total.
 */
using Sirenix.Serialization;
using Peldedex.Achievements;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class DeathGrowlPassive : PlayerPassive
{
    /// <summary>
    /// Reused for every retaliation; its damage and knockback fields are overwritten before each
    /// hit.
    /// </summary>
    private DamageData _damageData;
    private HeroHealth _linkedHealth;
    RunStatTracker _runStatTracker = null;
    string _saveKey = string.Empty;

    private const float PERCENT_100 = 100f;
    private const float MELEE_DISTANCE = 5.0f;

    /// <summary>
    /// A passive doesn't have progress, it is either activated or not. 1 if it is active.
    /// </summary>
    public override int GetProgress()
    {
        return 1;
    }

    /// <summary>
    /// Awake function.
    /// 
    /// Gets references.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (GameDataTouchpoint.Instance != null)
        {
            _runStatTracker = GameDataTouchpoint.Instance.RunStats;
        }
        // The key is unique per passive type; for example, type 3 gives "PassiveDamage3".
        _saveKey = "PassiveDamage" + ((int)PassiveType).ToString();
    }

    /// <summary>
    /// Activates the passive.
    /// </summary>
    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1.0f);
        IsActive = true;
        if (Hero.Instance != null)
        {
            // Keeps the health reference so that DeactivatePassive and OnDestroy detach from the
            // same instance.
            _linkedHealth = Hero.Instance.HeroHealth;
            _linkedHealth.OnDamaged += OnDamaged;
        }
    }

    private void OnDamaged(float amount, bool crit, EStatusType status, GameObject origin)
    {
        float chance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
        // Distance is measured from this object's position, and sources farther than 5 units are
        // ignored.
        if (origin != null && Random.Range(0f, PERCENT_100) <= chance 
            && Vector2.Distance(origin.transform.position, this.transform.position) < MELEE_DISTANCE
            && origin.TryGetComponent(out EnemyHealth enemyHealth))
        {
            _damageData.PhysicalDamage = _stats.GetBuffedStat(EWeaponStatType.Damage).GetAmount();
            _damageData.KnockbackForce = _stats.GetBuffedStat(EWeaponStatType.Knockback).GetAmount();
            // The knockback points from this object toward the attacker, pushing the attacker
            // away.
            _damageData.KnockbackDirection = (origin.transform.position - this.transform.position).normalized;

            OnUse?.Invoke(null, origin.transform.position, Quaternion.identity);
            // Damage and save values.
            float damageDone = enemyHealth.TakeDamage(_damageData);
            if (!string.IsNullOrEmpty(_saveKey) && _runStatTracker != null)
            {
                float currentDamage = damageDone;
                // Adds to any total already stored under this key, so the run stat keeps a running
                // sum.
                if (_runStatTracker.TryGetFloat(_saveKey, out float damage))
                {
                    currentDamage += damage;
                }
                _runStatTracker.SetFloat(_saveKey, currentDamage);
            }
        }
    }

    /// <summary>
    /// Deactivates the passive.
    /// </summary>
    public override void DeactivatePassive()
    {
        IsActive = false;
        if (_linkedHealth != null)
        {
            _linkedHealth.OnDamaged -= OnDamaged;
        }
    }

    /// <summary>
    /// Detaches from the hero's health in case this object is destroyed while still active.
    /// </summary>
    private void OnDestroy()
    {
        if (_linkedHealth != null)
        {
            _linkedHealth.OnDamaged -= OnDamaged;
        }
    }
}
