/*
 * TheMeggy gathers its imps, flies up and vanishes, then drops onto a spot marked by a pooled
 * flat-press telegraph; at difficulty 1 or more it also fires a ring of projectiles on impact.
 * StartAttack runs SummonImps, which waits for every imp and then calls StartAttack_Internal. That
 * method starts the pickup routine and acquires the telegraph with LandingSequence as its drop
 * callback. LandingSequence runs the fall, impact, completion and cooldown on the shared coroutine
 * host, and _coroutine stays set from then until the cooldown ends. ForceCancel stops whichever
 * stage is running and releases its sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class FlatPressAttack : BossAttack
{
    [Header("Linked boss")]
    [SerializeField] private TheMeggy _boss;

    [Header("Attack Duration")]
    [SerializeField] private BeatSecondVariable _cooldown = new(2f);
    [SerializeField] private BeatSecondVariable _windupDuration = new(2f);
    [SerializeField] private BeatSecondVariable _lockOnDuration = new(2f);

    [Header("Attack Parameters")]
    [SerializeField] private PoolableObjectReference _flatPressAttack;
    [SerializeField] private InitialStats _flatPressStats;

    [Header("Version 2 Attack Parameters")]
    [SerializeField] private PoolableObjectReference _projectileAttack;
    [SerializeField] private InitialStats _projectileStats;
    /// <summary>
    /// Replaced in Start by the buffed ProjectileCount stat.
    /// </summary>
    private int _projectileAmount = 20;

    [Header("Visual parameters")]
    [SerializeField] private TheMeggyAnimation _animation;
    [SerializeField] private SpriteRenderer _shadowRenderer;
    [SerializeField] private Vector2 _flyingOffset;

    [Header("FlyUp parameters")]
    [SerializeField] private BeatSecondVariable _windupFlyDuration = new(2f);
    [SerializeField] private BeatSecondVariable _landingTime = new(0.2f, true);
    [SerializeField] private BeatSecondVariable _landingAnimationTime = new(2f);
    [Header("Landing parameters")]
    [SerializeField] private Sprite _landingSprite;
    [SerializeField] private Vector2 _landingOffset;

    [Header("SFX parameters")]
    [SerializeField] private EventReference _onPickupSFX;
    [SerializeField] private EventReference _onFallingSFX;
    [SerializeField] private EventReference _onImpactSFX;
    private Transform _target;
    private Coroutine _coroutine;
    private Coroutine _pickupRoutine;
    private Coroutine _summonRoutine;
    private int _difficulty;
    private float _angleBetweenEuler;
    private float _offsetAngleEuler;
    private ManuallyInitialized _flatPressAttackDamage;
    private FMOD.Studio.EventInstance _pickupSFXReference;
    private FMOD.Studio.EventInstance _fallingSFXReference;

    private const float ANGLES_IN_CIRCLE = 360;
    private const string FLAT_PRESS_PICKUP = "Pickup";
    private const string FLAT_PRESS_DROP = "Drop";
    private const int MAX_DIFFICULTY = 1;
    /// <summary>
    /// The spacing divides the full circle; for example, 20 projectiles give 18 degrees. With a
    /// count of zero or less the spacing stays 0 and LaunchProjectiles fires nothing.
    /// </summary>
    private void Start()
    {
        _projectileAmount = Mathf.FloorToInt(_projectileStats.GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount());

        if (_projectileAmount <= 0)
            return;

        _angleBetweenEuler = ANGLES_IN_CIRCLE / _projectileAmount;
    }

    /// <summary>
    /// Only the landing-and-cooldown routine gates reuse; a pending summon or pickup does not.
    /// </summary>
    public override bool IsAvailable() => _coroutine == null;

    public override void StartAttack(Transform target, int version)
    {
        _target = target;
        _difficulty = version;
        _boss.ImpsAreFree = false;

        // A second StartAttack during the summon only overwrites the target and difficulty, and
        // the running summon carries on.
        if (_summonRoutine == null)
        {
            _summonRoutine = StartCoroutine(SummonImps());
        }
    }

    private void StartAttack_Internal()
    {
        _boss.HideImps();
        _boss.SetMeggyCollisionEnabled(false);
        _animation.PlayAnimation(FLAT_PRESS_PICKUP, false);
        _pickupRoutine = StartCoroutine(DisableVisual());
        // The telegraph's windup is the pickup wait plus the fly-up time, so it grows while the
        // boss rises. LandingSequence is handed on as the callback for when the drop lands.
        PooledObjects.Instance.AcquireObject(_flatPressAttack, new FlatPressProjectileContext(gameObject, transform.position,
                Quaternion.identity, null, _flatPressStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target, _target.position, _windupDuration.GetSeconds() + _windupFlyDuration.GetSeconds(),
                _lockOnDuration.GetSeconds(), LandingSequence), ShootFlatPress);
    }

    private IEnumerator DisableVisual()
    {
        yield return null;
        if (_shadowRenderer != null)
            _shadowRenderer.enabled = false;

        if (!_onPickupSFX.IsNull)
        {
            _pickupSFXReference = RuntimeManager.CreateInstance(_onPickupSFX);
            _pickupSFXReference.set3DAttributes(RuntimeUtils.To3DAttributes(_boss.transform.position));
            _pickupSFXReference.start();
        }

        yield return new WaitForBeatSeconds(_windupDuration);
        var initialPosition = (Vector2)transform.position;
        var elevatedPosition = (Vector2)_boss.transform.position + _flyingOffset;
        // The fly-up eases in quadratically: squared elapsed time is compared against squared
        // duration and used as the lerp ratio. For example, halfway through the rise the boss has
        // covered 25% of the distance.
        var flyUpDuration = _windupFlyDuration.GetSeconds().Duration;
        flyUpDuration *= flyUpDuration;
        var elapsedTime = 0f;

        // A zero fly duration skips the loop, so the boss is hidden without moving.
        while (elapsedTime * elapsedTime < flyUpDuration && _windupFlyDuration != 0)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
            _boss.transform.position = Vector2.Lerp(initialPosition, elevatedPosition, (elapsedTime * elapsedTime) / flyUpDuration);
            _pickupSFXReference.set3DAttributes(RuntimeUtils.To3DAttributes(_boss.transform.position));
        }

        _boss.gameObject.SetActive(false);

        // The pickup sound fades out and its handle is released once the boss is hidden.
        _pickupSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        _pickupSFXReference.release();
        _pickupSFXReference.clearHandle();
        _pickupRoutine = null;
    }

    private IEnumerator SummonImps()
    {
        _boss.SummonImps();
        // Polls each frame until the boss reports every imp available.
        yield return new WaitUntil(() => { return _boss.HasAllImpsAvailable; });
        _summonRoutine = null;
        StartAttack_Internal();
    }

    private void ShootFlatPress(ManuallyInitialized manuallyInitialized)
    {
        Shoot(manuallyInitialized);
        // Kept so ForceCancel can soft-destroy the telegraph if the attack is cut short.
        _flatPressAttackDamage = manuallyInitialized;
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coroutine = null;
    }

    private void LaunchProjectiles(Vector2 position)
    {
        // The projectile ring is added only at difficulty 1 or more.
        if (_difficulty < MAX_DIFFICULTY || _projectileAmount <= 0)
            return;

        for (int i = 0; i < _projectileAmount; i++)
        {
            PooledObjects.Instance.AcquireObject(_projectileAttack, new ProjectileContext(gameObject, position, 
                Quaternion.identity, null, _projectileStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target, GetTargetPosition(i, position)), Shoot);
        }
    }

    private Vector2 GetTargetPosition(int index, Vector3 initialPosition)
    {
        // Each projectile aims one unit from the impact point, rotated by index*spacing plus the
        // random offset. For example, an offset of 7 with 18-degree spacing aims at 7, 25, 43 and
        // so on, degrees from up.
        Vector2 toTarget = Vector2.up;
        float goalAngle = index * _angleBetweenEuler;
        return (Vector2)initialPosition + (Vector2)(Quaternion.Euler(0, 0, (goalAngle) + _offsetAngleEuler) * toTarget);
    }

    private IEnumerator FlatPressCompleteSequence(Vector2 position)
    {
        if (!_onFallingSFX.IsNull)
        {
            _fallingSFXReference = RuntimeManager.CreateInstance(_onFallingSFX);
            _fallingSFXReference.set3DAttributes(RuntimeUtils.To3DAttributes(_boss.transform.position));
            _fallingSFXReference.start();
        }


        _animation.SetAnimations(false);
        _animation.SpriteRenderer.sprite = _landingSprite;

        // The boss reappears at the landing offset from the impact point.
        // remainingTime/_landingTime then falls from 1 to 0, lerping it down linearly to the
        // impact point.
        var elevatedPosition = _boss.transform.position = position + _landingOffset;
        _boss.gameObject.SetActive(true);

        float remainingTime = _landingTime.GetSeconds();

        while (remainingTime > 0 && _landingTime != 0)
        {
            yield return null;
            remainingTime -= Time.deltaTime;
            _boss.transform.position = Vector2.Lerp(position, elevatedPosition, remainingTime / _landingTime);

            _fallingSFXReference.set3DAttributes(RuntimeUtils.To3DAttributes(_boss.transform.position));
        }

        _fallingSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        _fallingSFXReference.release();
        _fallingSFXReference.clearHandle();

        // Collision comes back only after the boss has landed.
        _boss.SetMeggyCollisionEnabled(true);

        // The snap also covers a zero landing time, where the loop is skipped.
        _boss.transform.position = position;

        // Gives each landing a new ring rotation somewhere within one spacing step.
        _offsetAngleEuler = Random.Range(0, _angleBetweenEuler);

        LaunchProjectiles(position);

        // Turns the boss toward the target before the drop animation plays.
        _animation.SetMirror(_target.position.x > transform.position.x);

        _animation.PlayAnimation(FLAT_PRESS_DROP, false);

        _animation.SetAnimations(true);

        if (_shadowRenderer != null)
            _shadowRenderer.enabled = true;

        if (!_onImpactSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onImpactSFX, transform.position);
        }

        yield return new WaitForBeatSeconds(_landingAnimationTime);

        FlatPressComplete();

        // FlatPressComplete has already reported the attack done, but _coroutine stays set through
        // the cooldown, so IsAvailable remains false until it ends.
        yield return Cooldown();
        _coroutine = null;
    }

    /// <summary>
    /// Called when the telegraph's drop lands. The _coroutine check ignores any drop that arrives
    /// while a landing sequence or its cooldown is still running.
    /// </summary>
    private void LandingSequence(Vector2 position)
    {
        if (_coroutine == null)
        {
            _coroutine = CoroutinesForNonBehaviours.StartThisCoroutine(FlatPressCompleteSequence(position));
        }
    }
    
    private void FlatPressComplete()
    {
        _flatPressAttackDamage = null;
        _boss.ShowImps();
        _difficulty = 0;
        _boss.gameObject.SetActive(true);
        OnBossAttackComplete?.Invoke();
    }

    /// <summary>
    /// Each running stage is stopped along with its sound. If the telegraph is still held, it is
    /// soft-destroyed and the boss is made visible and collidable again.
    /// </summary>
    public override void ForceCancel()
    {
        if (_summonRoutine != null)
        {
            StopCoroutine(_summonRoutine);
            _summonRoutine = null;
        }
        if (_pickupRoutine != null)
        {
            StopCoroutine(_pickupRoutine);
            _pickupRoutine = null;
            _pickupSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _pickupSFXReference.release();
            _pickupSFXReference.clearHandle();
        }
        
        if (_coroutine != null)
        {
            // This routine was started on the shared host, so it has to be stopped there rather
            // than with StopCoroutine.
            CoroutinesForNonBehaviours.StopThisCoroutine(_coroutine);
            _coroutine = null;
            _fallingSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _fallingSFXReference.release();
            _fallingSFXReference.clearHandle();
        }

        if (_flatPressAttackDamage != null)
        {
            _flatPressAttackDamage.SoftDestroy();
            _boss.gameObject.SetActive(true);
            _boss.SetMeggyCollisionEnabled(true);
        }

        _animation.SetAnimations(true);
        _target = null;
        _difficulty = 0;
    }

    private void OnDestroy()
    {
        if (GameState.IsInShutdown)
            return;

        // Any still-valid sounds are released here, because ForceCancel frees them only alongside
        // a running routine.
        if (_fallingSFXReference.isValid())
        {
            _fallingSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _fallingSFXReference.release();
            _fallingSFXReference.clearHandle();
        }

        if (_pickupSFXReference.isValid())
        {
            _pickupSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _pickupSFXReference.release();
            _pickupSFXReference.clearHandle();
        }

        ForceCancel();
    }
}
