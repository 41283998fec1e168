/*
 * Orbiting damage field that repeatedly hits whatever stays inside its linked trigger colliders.
 * EarlyInitialize reads area, damage, orbit speed and hit interval from the weapon stats. It also
 * subscribes EnterArea and ExitArea to each EventCollider, and those handlers keep _hitTargets
 * current. FixedUpdate counts down the hit interval, damages every listed target when it runs out,
 * and spins _orbitParent. SoftDestroy and OnDestroy remove the subscriptions, and SoftDestroy also
 * clears targets and timers so the object starts fresh next time.
 */
using DG.Tweening;
using FMODUnity;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class TheComingStormDamage : Damage
{
    [SerializeField]
    private Transform _orbitParent;
    [SerializeField]
    private List<EventCollider> _linkedColliders = new List<EventCollider>();
    [SerializeField]
    private bool _clockwise = true;

    /// <summary>
    /// Each entry pairs the collider used for the hit point with its IDamageable. A collider that
    /// enters two linked colliders is listed twice and hit twice per interval.
    /// </summary>
    protected List<System.Tuple<Collider2D, IDamageable>> _hitTargets = new List<System.Tuple<Collider2D, IDamageable>>();
    private float _area;
    private float _orbitSpeed;

    private bool _allowOrbiting;
    private float _angle;
    private float _hitInterval;
    private float _timeUntilNextHit;
    private const float FULL_CIRCLE = 360;
    private float _inactiveTime;

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        if (context is DamageContext damageContext)
        {
            // Each stat adds DynamicStats to the buffed value when DynamicStats is present, and
            // otherwise uses the buffed value alone.
            _area = (damageContext.DynamicStats != null ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + damageContext.DynamicStats.GetStat(EWeaponStatType.Area) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area)).GetAmount();
            _damageData.PhysicalDamage = (damageContext.DynamicStats != null ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();
            _orbitSpeed = (damageContext.DynamicStats != null ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Movement) + damageContext.DynamicStats.GetStat(EWeaponStatType.Movement) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Movement)).GetAmount();
            // Converted to seconds because FixedUpdate subtracts fixedDeltaTime from it.
            _hitInterval = (float)new BeatSecondVariable((damageContext.DynamicStats != null ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) + damageContext.DynamicStats.GetStat(EWeaponStatType.HitInterval) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval)).GetAmount(), true).GetSeconds();
        }

        transform.localScale = new Vector3(_area * 2, _area * 2, 1);
        _timeUntilNextHit = _hitInterval;

        foreach (EventCollider linkedCollider in _linkedColliders)
        {
            linkedCollider.OnTriggerEnter += EnterArea;
            linkedCollider.OnTriggerExit += ExitArea;
        }

        _allowOrbiting = true;
    }

    public void FixedUpdate()
    {
        // While inactive, neither hits nor rotation advance; SetInactiveTime arms this pause.
        if (_inactiveTime > 0)
        {
            _inactiveTime -= Time.fixedDeltaTime;
            return;
        }

        if (!_allowOrbiting || _orbitParent == null)
        {
            return;
        }

        // With a 0.5 s interval and a 0.02 s fixed step, targets are hit every 25 steps. If the
        // interval is zero, the countdown never starts and no hits happen, which is the state
        // SoftDestroy leaves.
        if (_timeUntilNextHit > 0)
        {
            _timeUntilNextHit -= Time.fixedDeltaTime;
            if (_timeUntilNextHit <= 0)
            {
                DamageHitObjects();
                _timeUntilNextHit = _hitInterval;
            }
        }

        if (_clockwise)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the orbit turns
            // _orbitSpeed degrees per second.
            _angle -= _orbitSpeed * Time.deltaTime;
        }
        else
        {
            _angle += _orbitSpeed * Time.deltaTime;
        }
        
        if (_angle > FULL_CIRCLE)
        {
            _angle -= FULL_CIRCLE;
        }
        _orbitParent.rotation = Quaternion.Euler(0, 0, _angle);
    }

    public void SetInactiveTime(BeatSecondVariable time)
    {
        _inactiveTime = (float)time.GetSeconds();
    }

    public override void SoftDestroy()
    {
        foreach (EventCollider linkedCollider in _linkedColliders)
        {
            linkedCollider.OnTriggerEnter -= EnterArea;
            linkedCollider.OnTriggerExit -= ExitArea;
        }        

        _hitTargets.Clear();
        // Zeroing both timers stops hits until EarlyInitialize sets them again.
        _timeUntilNextHit = 0;
        _hitInterval = 0;
        _allowOrbiting = false;
        _angle = 0;
        _orbitParent.rotation = Quaternion.Euler(0, 0, _angle);

        base.SoftDestroy();
    }

    /// <summary>
    /// Unsubscribes in case the object is destroyed without SoftDestroy running.
    /// </summary>
    private void OnDestroy()
    {
        _allowOrbiting = false;
        _angle = 0;
        foreach (EventCollider linkedCollider in _linkedColliders)
        {
            linkedCollider.OnTriggerEnter -= EnterArea;
            linkedCollider.OnTriggerExit -= ExitArea;
        }
    }

    private void DamageHitObjects()
    {
        // Walks from the end, so if TakeDamage leads to ExitArea removing the current entry, the
        // entries still to visit keep their indices.
        for (int i = _hitTargets.Count - 1; i >= 0; i--)
        {
            OnPreHit?.Invoke(_hitTargets[i].Item1.ClosestPoint(transform.position));
            float damageDone = _hitTargets[i].Item2.TakeDamage(_damageData);
            OnHit?.Invoke(damageDone);
        }
    }

    private void EnterArea(Collider2D collider)
    {
        if (collider.TryGetComponent(out IDamageable damageable))
        {
            _hitTargets.Add(new System.Tuple<Collider2D, IDamageable>(collider, damageable));
        }
    }

    private void ExitArea(Collider2D collider)
    {
        // Removes only the first entry for that collider.
        int index = _hitTargets.FindIndex(tuple => tuple.Item1 == collider);
        if (index >= 0)
        {
            _hitTargets.RemoveAt(index);
        }
    }
}
