using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The Drum snail change into Kamikaze enemy which will explode after a certain amount of time or not
/// the closer it get to the player
/// The projectile are AoE 
/// </summary>
public class KamikazeEnemy : Enemy
{
    [Header("DrumSnail parameters")]
    [SerializeField]
    private EnemyAnimation _animation;

    [SerializeField]
    private PoolableObjectReference _damageReference;

    [SerializeField]
    private InitialStats _weaponStats;

    [SerializeField]
    private EventCollider _activationCondition;

    [SerializeField]
    private float _preparationSpeedModifier = 0.5f;

    private PreviewedAOE _spawnedDamage;

    private Coroutine _explosionSequence;

    #region String constant

    private const string ATTACKING_ANIMATION = "Attacking";
    private const string MOVING_ANIMATION = "Moving";

    #endregion

    #region MonoBehaviour Functions

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Also removed here in case the object is destroyed while waiting for a beat.
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        if (_activationCondition != null)
        {
            _activationCondition.OnTriggerEnter -= TargetEntered;
        }
    }

    #endregion

    #region IPoolableObject Functions

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);
        _animation.PlayAnimation(MOVING_ANIMATION, false);
    }

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        // Subscribed again on every Initialize, since both TargetEntered and SoftDestroy remove
        // it.
        if (_activationCondition != null)
        {
            _activationCondition.OnTriggerEnter += TargetEntered;
        }
    }

    /// <summary>
    /// Only the first trigger entry counts. The handler unsubscribes itself, slows the enemy and
    /// waits for the next beat.
    /// </summary>
    private void TargetEntered(Collider2D collision)
    {
        _animation.PlayAnimation(ATTACKING_ANIMATION, false);
        _movement.SpeedIntensity = _preparationSpeedModifier;
        _activationCondition.OnTriggerEnter -= TargetEntered;

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
    }

    private void OnBeat()
    {
        // One-shot: the listener is removed on the first beat, so only one explosion is spawned.
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        if (_damageReference != null)
        {
            PooledObjects.Instance.AcquireObject(_damageReference, new DamageContext(gameObject, transform.position,
                transform.rotation, transform, _weaponStats), Shoot);
        }
    }

    /// <summary>
    /// The additionnal destruction variable for this enemy
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();
        if (_activationCondition != null)
        {
            _activationCondition.OnTriggerEnter -= TargetEntered;
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        // Restores normal pattern and speed after TargetEntered slowed the enemy, so a pooled
        // reuse starts normally.
        _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        _movement.SpeedIntensity = 1.0f;

        if (_explosionSequence != null)
        {
            StopCoroutine(_explosionSequence);
            _explosionSequence = null;
        }

        if (_spawnedDamage != null)
        {
            _spawnedDamage.SoftDestroy();
            _spawnedDamage = null;
        }
    }

    /// <summary>
    /// Every enemies need to have an 'OnDeath' that will call <see cref="ManuallyInitialized.SoftDestroy"/> on <see cref="_manuallyInitialized"/>
    /// as this is the proper way to have an enemy destroyed and called back to the pool
    /// </summary>
    /// <param name="lastOrigin"></param>
    protected override void OnDeath(GameObject lastOrigin)
    {
        if (_activationCondition != null)
        {
            _activationCondition.OnTriggerEnter -= TargetEntered;
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        // Dying before the explosion ends cancels the pending AOE and the sequence.
        if (_spawnedDamage != null)
        {
            _spawnedDamage.SoftDestroy();
            _spawnedDamage = null;
        }

        if(_explosionSequence != null)
        {
            StopCoroutine(_explosionSequence);
            _explosionSequence = null;
        }

        base.OnDeath(lastOrigin);
    }

    #endregion

    /// <summary>
    /// The animation now only serve to add telegraph to the player that an incoming explosion is comeing
    /// and when the explosion will happen
    /// <br>
    /// The animation and its content are not synced anymore as it was for demoing the visual
    /// </br>
    /// </summary>
    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        _spawnedDamage = manuallyInitialized.GetComponent<PreviewedAOE>();

        // Guarded so that a second spawned AOE cannot start a second sequence.
        if (_explosionSequence == null) 
        { 
            _explosionSequence = StartCoroutine(ExplosionSequence());
        }
    }

    private IEnumerator ExplosionSequence()
    {
        //Set up the duration of the exposion to be same as the lifetime of the stats
        BeatSecondVariable sequenceTimer = new BeatSecondVariable(_weaponStats.GetBuffedStat(EWeaponStatType.Lifetime).GetAmount(), true);
        // Waits the weapon's Lifetime stat counted as beats; a Lifetime of 4 means four beats.
        yield return new WaitForBeatSeconds(sequenceTimer);

        // Cleared before SoftDestroy so its cleanup neither cancels the finished AOE nor stops
        // this running coroutine.
        _spawnedDamage = null;
        _explosionSequence = null;
        _manuallyInitialized.SoftDestroy();
    }
}
