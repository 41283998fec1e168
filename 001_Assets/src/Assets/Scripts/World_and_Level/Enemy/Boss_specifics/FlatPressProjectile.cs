/*
 * Pooled telegraph for the flat press. Over the windup it grows from its starting scale to twice
 * its area, then launches as a normal projectile toward its aim point. On reaching the target, it
 * waits the randomized lock-on time plus the time to the next half-beat point. It then spawns the
 * damage object with the same stats and drop callback, and soft-destroys itself. SoftDestroy
 * resets the timers and stops a pending drop, so a reused instance starts from zero.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class FlatPressProjectile : Projectile
{
    [Header("Flat Press Parameters")]
    [SerializeField] protected float _lockonMinEffectiveness = 0.9f;
    [SerializeField] protected float _lockonMaxEffectiveness = 1.1f;
    [SerializeField] protected Vector3 _iniitalScale = Vector3.one;
    [SerializeField] protected PoolableObjectReference _damageProjectile;

    protected float _initialWindupDuration;
    protected float _windupDuration;
    protected float _lockOnDuration;
    protected Vector3 _goalScale = Vector3.one;
    protected Coroutine _dropSetupRoutine;
    protected InitializationContext _context;

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if (context is FlatPressProjectileContext fp_context)
        {
            _lockOnDuration = fp_context.LockOnDuration;
            // Lock-on time is scaled by a random factor, 0.9 to 1.1 by default, so 2 s becomes
            // anywhere from 1.8 to 2.2 s.
            _lockOnDuration *= Random.Range(_lockonMinEffectiveness, _lockonMaxEffectiveness);
            _windupDuration = fp_context.WindupDuration;
        }

        transform.localScale = _initialScale;

        // The goal scale on x and y is twice _area.
        _goalScale = new(_area * 2, _area * 2, 1);

        _context = context;
        // DropInitiation unsubscribes itself, so each initialization starts at most one drop.
        OnTargetReached += DropInitiation;
    }

    private void DropInitiation()
    {
        OnTargetReached -= DropInitiation;

        if (_dropSetupRoutine == null)
        {
            _dropSetupRoutine = StartCoroutine(DropDelay());
        }
    }

    private IEnumerator DropDelay()
    {
        yield return new WaitForSeconds(_lockOnDuration);
        // Waits to the next beat plus half a beat interval; for example, 0.2 s to the beat with
        // 0.5 s beats waits 0.45 s.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute + (PaceController.Instance.TimeBetweenBeats * .5f));
        if (_context is FlatPressProjectileContext fp_context) 
            PooledObjects.Instance.AcquireObject(_damageProjectile, new FlatPressDamageContext(gameObject, transform.position,
                Quaternion.identity, null, fp_context.LinkedStats, fp_context.DynamicStats, fp_context.OnDrop), null);
        _dropSetupRoutine = null;
        _manuallyInitialized.SoftDestroy();
    }

    /// <summary>
    /// Launch only arms the windup; base.Launch runs later, from Update, once the windup has
    /// elapsed.
    /// </summary>
    public override void Launch()
    {
        _initialWindupDuration = _windupDuration;
    }

    protected override void Update()
    {
        // The scale lerps from initial to goal as the remaining windup falls from full to zero. An
        // _initialWindupDuration of 0 means the windup has not been armed or has been reset.
        if (_windupDuration > 0 && _initialWindupDuration != 0)
        {
            transform.localScale = Vector3.Lerp(_goalScale, _iniitalScale, _windupDuration / _initialWindupDuration);
            _windupDuration -= Time.deltaTime;

            // Remaining time drops below zero on only one frame, because the outer check then
            // fails, so base.Launch runs once.
            if (_windupDuration < 0)
            {
                base.Launch();
            }
        }
    }

    public override void PrepareForUsage()
    {
        base.PrepareForUsage();
        transform.localScale = _initialScale;
    }


    public override void SoftDestroy()
    {
        base.SoftDestroy();
        _initialWindupDuration = 0;
        _windupDuration = 0;
        _lockOnDuration = 0;
        _goalScale = Vector3.one;
        _context = null;
        transform.localScale = _initialScale;

        if (_dropSetupRoutine != null)
        {
            StopCoroutine(_dropSetupRoutine);
            _dropSetupRoutine = null;
        }
    }
}
