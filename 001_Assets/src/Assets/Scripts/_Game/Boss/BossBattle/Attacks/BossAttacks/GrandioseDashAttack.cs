/*
 * Runs a boss dash in three stages. During the intro a pooled damage telegraph is spawned and
 * turned toward the target. The boss then charges along the target direction at boosted speed,
 * with its sprite tilted and a VFX attached, and afterwards returns to its previous movement and
 * cools down. Version 0 starts through MatchIntroTiming, which lets the boss walk toward the
 * target until the intro lines up with the next beat, while higher versions go to the VanishAttack
 * base and OnReappear starts the core routine directly. Temporary changes to speed intensity,
 * movement pattern, sprite offset and rotation are tracked in fields so that ForceCancel can undo
 * them mid-dash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using UnityEngine.Events;

public class GrandioseDashAttack : VanishAttack
{
    private const string DASH_INTRO = "DashIntro";
    private const string DASH_LOOP = "Dash";
    private const string DASH_OUTRO = "DashOutro";

    [Header("GrandioseDash Parameters")]
    [SerializeField] private PoolableObjectReference _dashDamage;
    [SerializeField] private InitialStats _dashStats;
    /// <summary>
    /// Added to the animation transform's local position only during the dash loop.
    /// </summary>
    [SerializeField] private Vector2 _spriteOffset = Vector2.zero;
    [Header("Animation Parameters")]
    [SerializeField] private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _introDuration = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _dashDuration = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _outroDuration = new BeatSecondVariable(2f);

    [Space]
    [Header("Vanish Parameters")]
    [SerializeField, Range(0f, 10f)] private float _offset = 1f;

    [SerializeField] protected Vector2 _spawnOffset = Vector2.zero;
    [SerializeField] protected Vector3 _spawnScale = Vector3.one;

    // SFX
    [Space]
    [Header("SFX parameters")]
    [SerializeField] protected EventReference _onWarningSFX;

    // VFX
    [Header("VFX parameters")]
    [SerializeField] protected PoolableObjectReference _onActivateVFX;
    [SerializeField] protected Transform _VFXparent;
    [SerializeField] protected bool _multiplyZScaleByParent;

    private Coroutine _coreRoutine;
    private EMovementPattern _initialMovement;
    private ManuallyInitialized _spawnedDash;
    private Transform _target;
    /// <summary>
    /// Multiplier on the boss's speed during the dash; when _dashStats is set, StartAttack and
    /// ForceCancel replace the default 2 with its buffed Movement stat.
    /// </summary>
    private float _speedModifier = 2f;
    /// <summary>
    /// Aim point for the telegraph and the sprite tilt; it is refreshed every intro frame and once
    /// more when the dash starts, so the sprite tilt follows the target's position at that moment.
    /// </summary>
    private Vector2 _targetPosition = Vector2.zero;
    private VFXObject _spawnedVFX;
    /// <summary>
    /// Sprite rotation recorded in StartAttack and restored by ResetVisualRotation.
    /// </summary>
    private Quaternion _initialRotation = Quaternion.identity;
    /// <summary>
    /// Holds the animation's local position only while _spriteOffset is applied, so that
    /// ForceCancel can undo the offset.
    /// </summary>
    private Vector3? _originalLocalPos;

    // --------------------------------------------

    public override Vector2 GetVanishPosition()
    {
        // Uses any angle; unlike the chain attack, this ignores the hero's input.
        float angle = Random.Range(0, 2 * Mathf.PI);
        return  new Vector2(Mathf.Cos(angle) * _offset, Mathf.Sin(angle) * _offset) + (Vector2)_target.position;
    }

    public override void ForceCancel()
    {
        base.ForceCancel();
        if(_spawnedDash != null)
        {
            _spawnedDash.SoftDestroy();
            _spawnedDash = null;
        }

        // Holds a pattern only during MatchIntroTiming's wait or the dash loop, so movement and
        // intensity are reset only if the cancel lands in one of those windows.
        if(_initialMovement != EMovementPattern.Invalid)
        {
            _boss.Movement.ChangeMovementType(_initialMovement);
            _boss.Movement.SpeedIntensity = 1f;
            _initialMovement = EMovementPattern.Invalid;
        }
        if(_coreRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;
        }

        // Undoes _spriteOffset if the cancel lands during the dash loop.
        if(_originalLocalPos.HasValue)
        {
            _animation.transform.localPosition = _originalLocalPos.Value;
            _originalLocalPos = null;
        }

        if(_dashStats != null)
        {
            _speedModifier = _dashStats.GetBuffedStat(EWeaponStatType.Movement).GetAmount();
        }

        _target = null;
        _targetPosition = Vector2.zero;
        // Puts the sprite back to the rotation recorded at StartAttack, and then clears the
        // record.
        ResetVisualRotation();
        _initialRotation = Quaternion.identity;
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && _coreRoutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        _target = target;
        // Set before any spawn callback, because OnDashSpawned aims the telegraph with it.
        _targetPosition = _target.position;
        // Recorded before any tilt so that ResetVisualRotation can return the sprite to it.
        _initialRotation = _animation.SpriteRenderer.transform.localRotation;
        
        if(_dashStats != null)
        {
            _speedModifier = _dashStats.GetBuffedStat(EWeaponStatType.Movement).GetAmount();
        }

        if(version > 0)
        {
            base.StartAttack(target, version);
            return;
        }
            
        if(_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(MatchIntroTiming());
        }
    }

    private IEnumerator MatchIntroTiming()
    {
        _initialMovement = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        // Waits TimeToNextBeatAbsolute minus the intro's seconds so that the intro ends on the
        // beat; the boss keeps walking toward the target meanwhile.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute - (float)_introDuration.GetSeconds());
        // Restored before the core routine starts, so the routine records the real pattern for the
        // dash and not MoveToTarget.
        _boss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;
        yield return CoreDashAttack();
    }

    protected override void OnReappear()
    {
        if(_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(CoreDashAttack());
        }
    }

    /// <summary>
    /// Unlike the chain attack, the movement has already been restored in the core routine before
    /// this runs.
    /// </summary>
    private void AttackComplete()
    {
        OnBossAttackComplete?.Invoke();
        _spawnedDash = null;
        _target = null;
        _targetPosition = Vector2.zero;
    }

    private IEnumerator CoreDashAttack()
    {
        _animation.PlayAnimation(DASH_INTRO, false);
        if(!_onWarningSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onWarningSFX, transform.position);
        }

        // The last argument is speed × _speedModifier × dash seconds, the distance covered at that
        // speed over the dash; for example, speed 4, modifier 2 and a 1.5 s dash give 12 units.
        GrandioseDashDamageContext damageContext = new GrandioseDashDamageContext(gameObject, transform.position, Quaternion.identity, transform, _dashStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _introDuration, _boss.Movement.Speed * _speedModifier * (float)_dashDuration.GetSeconds());
        PooledObjects.Instance.AcquireObject(_dashDamage, damageContext, OnDashSpawned);
        
        float elapsedTime = 0f, durationInSeconds = (float)_introDuration.GetSeconds();
        // Each intro frame re-aims the telegraph at the target's current position; every update
        // happens after a yield, and a zero-length intro skips the loop.
        while (elapsedTime < durationInSeconds)
        {
            yield return null;
            _targetPosition = _target.position;
            RotateDash();
            elapsedTime += Time.deltaTime;
        }

        _animation.PlayAnimation(DASH_LOOP, false);
        Vector3 originalLocalPos = _animation.transform.localPosition;
        // Also stored in the field so that ForceCancel can restore it; the local copy serves the
        // normal restore.
        _originalLocalPos = originalLocalPos;
        _animation.transform.localPosition += (Vector3)_spriteOffset;
        _initialMovement = _boss.Movement.MovementPattern;

        // Skipping zero keeps the later division safe and makes the multiply and divide cancel
        // out: an intensity of 1 becomes 2 for the dash and returns to 1.
        if(_speedModifier != 0f && _boss.Movement.SpeedIntensity != 0f)
        {
            _boss.Movement.SpeedIntensity *= _speedModifier;
        }

        _boss.Movement.ChangeMovementType(EMovementPattern.MoveInTargetDirection);
        _targetPosition = _target.position;
        // Reinitializes movement with a context that carries the target, for the direction-based
        // pattern.
        _boss.Movement.Initialize(new EnemyContext(null, _boss.transform.position, _boss.transform.rotation, null, _target));
        // One physics step passes before the sprite is tilted and the VFX is started.
        yield return new WaitForFixedUpdate();

        RotateVisual();
        PlayFX();
        yield return new WaitForBeatSeconds(_dashDuration);

        // Mirrors the guard above so that the intensity goes back to its pre-dash value.
        if(_speedModifier != 0f && _boss.Movement.SpeedIntensity != 0f)
        {
            _boss.Movement.SpeedIntensity /= _speedModifier;
        }
        
        ResetVisualRotation();
        _animation.transform.localPosition = originalLocalPos;
        _originalLocalPos = null;
        _boss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;
        _animation.PlayAnimation(DASH_OUTRO, false);
        StopFX();

        yield return new WaitForSeconds((float)_outroDuration);
        AttackComplete();
        yield return Cooldown();
        _coreRoutine = null;
    }

    private void OnDashSpawned(ManuallyInitialized spawnedDash)
    {
        _spawnedDash = spawnedDash;
        RotateDash();
    }

    private void RotateDash()
    {
        if(_spawnedDash == null)
        {
            return;
        }

        Vector3 targetDirection = _targetPosition - (Vector2)this.transform.position;
        float angle = Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg;
        // The -90 turns the telegraph's local up axis toward the target: a target straight to the
        // right gives atan2 0°, so the rotation is -90°.
        _spawnedDash.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90);
    }

    private void RotateVisual()
    {
        if(_animation.SpriteRenderer == null)
        {
            return;
        }

        Vector3 targetDirection = _targetPosition - (Vector2)transform.position;
        // Scales the vertical component by |sin(CameraRotation)|, read as radians by Mathf.Sin;
        // with a factor of 0.5, a diagonal (1, 1) becomes (1, 0.5) and the tilt drops from 45° to
        // about 26.6°.
        targetDirection = Vector3.Scale(targetDirection, new Vector3(1f, Mathf.Abs(Mathf.Sin(MainCamera.Instance.CameraRotation)), 1f));
        float angle = Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg;

        // The two facings differ by 180°: unflipped, a target to the right gives -180°, and
        // flipped it gives 0°.
        if(_animation.SpriteRenderer.flipX)
        {
            _animation.SpriteRenderer.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
        else
        {
            _animation.SpriteRenderer.transform.localRotation = Quaternion.Euler(0f, 0f, angle - 180);
        }
    }

    private void ResetVisualRotation()
    {
        if(_animation.SpriteRenderer == null)
        {
            return;
        }
        _animation.SpriteRenderer.transform.localRotation = _initialRotation;
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coreRoutine = null;
    }

    private void OnDestroy()
    {
        if(GameState.IsInShutdown)
        {
            return;
        }
        // The VFX is stopped separately because ForceCancel does not stop it.
        StopFX();
        ForceCancel();
    }

    private void PlayFX()
    {
        if(_onActivateVFX != null)
        {
            Vector3 scale = _spawnScale;
            if(_multiplyZScaleByParent && _VFXparent != null)
            {
                // The Z scale is multiplied by the parent's X scale, so 1 with a parent X scale of
                // 2 gives 2.
                scale.z *= _VFXparent.localScale.x;
            }
            // With a parent, the offset is passed on its own; without one, it is added to this
            // object's position. The rotation is -90° or 90° about Z depending on flipX.
            VFXContext context = new VFXContext(gameObject, _VFXparent ? (Vector3)_spawnOffset : transform.position + (Vector3)_spawnOffset, _animation.SpriteRenderer.flipX ? Quaternion.Euler(0f, 0f, -90f) : Quaternion.Euler(0f, 0f, 90f), scale, _VFXparent);
            PooledObjects.Instance.AcquireObject(_onActivateVFX, context, VFXSpawned);
        }
    }

    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Keeps a reference only if the spawned object has a VFXObject, which StopFX later stops.
        if(!manuallyInitialized.TryGetComponent(out _spawnedVFX))
        {
            _spawnedVFX = null;
        }
    }

    private void StopFX()
    {
        if(_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }
    }
}
