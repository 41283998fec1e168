/*
 * Previewed area weapon that snaps damage around a circle of wedges. SetTargeting picks a random
 * turning direction and a start angle a few wedges to one side of the target. Update then counts
 * down the lifetime. It spawns the hand on the first expiry. On each later expiry it damages the
 * current wedge, steps the angle by 45 degrees and shows the next wedge's preview.
 * _activationCount drives this: it runs from -1 before the hand to past _targetActivationCount,
 * when the vanish plays and the damage is destroyed. SoftDestroy resets counters and visuals for
 * reuse.
 */
using FMODUnity;
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct SnapArea
{
    /// <summary>
    /// Wedge bounds in degrees, with x exclusive and y inclusive, matched against _targetAngle in
    /// ActivateSnapArea.
    /// </summary>
    public Vector2Int AreaAngle;
    public GameObject FullArea;
    public GameObject PreviewArea;
    public Collider2D DamageArea;

    /// <summary>
    /// A default SnapArea has all three references null, so _targetArea is invalid until
    /// ActivateSnapArea assigns a wedge.
    /// </summary>
    public bool IsValid => FullArea != null && PreviewArea != null && DamageArea != null;
}

public class TheSnapDamage : PreviewedAOE
{
    /// <summary>
    /// Added to the lifetime when the vanish starts, so Update does not reach zero again while
    /// DestroySequence plays.
    /// </summary>
    private const int DESTROY_LIFETIME = 1000;
    private const int ANGLE_BETWEEN_SNAPS = 45;
    /// <summary>
    /// Activation count at which the turning direction flips when tick-back is on.
    /// </summary>
    private const int TICK_BACK_AMOUNT = 8;
    private const string APPEAR_ANIMATION = "Appear";
    private const string VANISH_ANIMATION = "Vanish";
    private const string SNAP_ANIMATION = "Snap";

    [Header("Snap Parameters")]
    [SerializeField]
    private int _areasAheadOfPlayer;
    [SerializeField]
    private BeatSecondVariable _vanishDuration = new BeatSecondVariable(1);
    [SerializeField]
    private BeatSecondVariable _snapAnimationTimeUntilSnap = new BeatSecondVariable(1);
    [SerializeField]
    private Collider2D _centerCollider;
    [SerializeField]
    private Transform _inverseScaleTransform;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private SpriteRenderer _handSprite;
    [Space, SerializeField]
    private PoolableObjectReference _onActivateVFX;
    [SerializeField]
    private bool _multiplyZScaleByLinked;
    
    [Space, SerializeField]
    private List<SnapArea> _snapAreas = new List<SnapArea>();
    [SerializeField]
    private Vector2 _spawnOffset = Vector2.zero;
    [SerializeField]
    private Vector3 _spawnScale = Vector3.one;
    [SerializeField]
    private EventReference _onAppearSFX;
    [SerializeField]
    private EventReference _onSnapSFX;
    [SerializeField]
    private EventReference _onExplodeSFX;

    private int _activationCount = -1;
    private int _targetActivationCount = 1;
    private bool _tickBack;
    private float _targetAngle;
    private BeatSecondVariable _initialLifeTime = new BeatSecondVariable(0);
    private SnapArea _targetArea;
    private int _directionModifier = 1;
    private Coroutine _destroyRoutine;
    private VFXObject _spawnedVFX;
    private const string ANIMATION_SPEED = "AnimationSpeed";
    /// <summary>
    /// Animator speed is the current BPM over this value: at 120 BPM the animations play at 120 /
    /// 80 = 1.5.
    /// </summary>
    private const int ANIMATION_BPM = 80;
    private float _animationSpeed = 1;

    public override void PrepareForUsage()
    {
        base.PrepareForUsage();

        if (_centerCollider != null)
        {
            _centerCollider.enabled = false;
        }

        if (_handSprite != null)
        {
            _handSprite.enabled = false;
        }
    }

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if (_inverseScaleTransform != null)
        {
            // Counter-scales a child against the area's diameter. An _area of 2 gives a scale of 4
            // and a child scale of 0.25, so the child keeps unit size.
            _inverseScaleTransform.localScale = new Vector3(1f / (_area * 2), 1f / (_area * 2), 1);
        }

        if (PaceController.Instance != null && PaceController.Instance.BPM != 0)
        {
            _animationSpeed = PaceController.Instance.BPM / (float)ANIMATION_BPM;
            _animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
        }

        // Kept so each snap can re-add one full period to the running lifetime.
        _initialLifeTime = _lifeTime;
    }

    public void SetTargeting(Transform target, bool tickBack)
    {
        // Random.Range with ints excludes the upper bound, so this yields 0 or 1, and 0 becomes
        // -1; the direction is always ±1.
        _directionModifier = Random.Range(0, 2);
        if (_directionModifier == 0)
        {
            _directionModifier--;
        }
        // With 8 wedges this is 8 activations, or 16 when ticking back.
        _targetActivationCount = tickBack ? _snapAreas.Count * 2 : _snapAreas.Count;
        _tickBack = tickBack;

        // Angle from up to the target, counterclockwise positive, in -180 to 180. Adding half a
        // 45-degree wedge shifts it, and negatives wrap into 0 to 360.
        _targetAngle = Vector2.SignedAngle(Vector2.up, target.position - transform.position);
        _targetAngle += 22.5f;
        if (_targetAngle < 0)
        {
            _targetAngle += 360;
        }
        // Runs _areasAheadOfPlayer + 1 times, so 2 areas ahead moves the start 135 degrees to one
        // side.
        for (int i = 0; i <= _areasAheadOfPlayer; i++)
        {
            _targetAngle += ANGLE_BETWEEN_SNAPS * _directionModifier;
            if (_targetAngle < 0)
            {
                _targetAngle += 360;
                continue;
            }
            if (_targetAngle > 360)
            {
                _targetAngle -= 360;
                continue;
            }
        }
        // Reversed so the later steps sweep back across the target from the offset start.
        _directionModifier *= -1;
    }

    protected override void Update()
    {
        if (!_initialized)
        {
            return;
        }

        _lifeTime -= Time.deltaTime;
        if (_lifeTime <= 0)
        {
            // On the first expiry, the hand appears and the count starts at 0 without a wedge
            // being activated. The next expiry damages whatever _targetArea holds and then
            // activates a wedge.
            if (_activationCount < 0)
            {
                SpawnHand();

                _activationCount = 0;
                _lifeTime += _initialLifeTime;
            }
            else
            {
                DamageTargetArea();
                _activationCount++;
                UpdateTargetDirection();

                // The destroy starts once the count passes the target, for example on the ninth
                // increment with a target of 8. _destroyRoutine keeps it from starting twice.
                if (_targetActivationCount < _activationCount)
                {
                    if (_destroyRoutine == null)
                    {
                        _destroyRoutine = StartCoroutine(DestroySequence());
                        _lifeTime += DESTROY_LIFETIME;
                    }
                }
                else
                {
                    ActivateSnapArea();
                }
            }
        }
    }

    private void SpawnHand()
    {   
        if (_handSprite != null)
        {
            _handSprite.enabled = true;
        }

        if (_animator != null)
        {
            _animator.Play(APPEAR_ANIMATION, -1, 0);
        }

        if (!_onAppearSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onAppearSFX, transform.position);
        }

        Explose();
        if (_previewArea != null)
        {
            _previewArea.SetActive(false);
        }        

        if (_centerCollider != null)
        {
            _centerCollider.enabled = true;
        }
    }

    private void UpdateTargetDirection()
    {
        // With tick-back on, the direction flips when the count reaches eight, so the sweep
        // returns the way it came.
        if (_activationCount == TICK_BACK_AMOUNT && _tickBack)
        {
            _directionModifier *= -1;
        }

        // Stepping wraps by one turn: 350 + 45 = 395 becomes 35, and -10 becomes 350.
        _targetAngle += ANGLE_BETWEEN_SNAPS * _directionModifier;
        if (_targetAngle < 0)
        {
            _targetAngle += 360;
        }
        else if (_targetAngle > 360)
        {
            _targetAngle -= 360;
        }        
    }

    private void DamageTargetArea()
    {
        if (_targetArea.IsValid)
        {
            if (!_onExplodeSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_onExplodeSFX, transform.position);
            }
            if (_onActivateVFX != null)
            {
                Transform targetParent = _targetArea.FullArea.transform;
                // The VFX offset is scaled by the wedge's world scale in x and y, and z is placed
                // one unit from the wedge.
                Vector3 spawnPosition = targetParent.position + new Vector3(_spawnOffset.x * targetParent.lossyScale.x, _spawnOffset.y * targetParent.lossyScale.y, 1f);
                PooledObjects.Instance.AcquireObject(_onActivateVFX, new VFXContext(gameObject, spawnPosition, targetParent.rotation, new Vector3(_spawnScale.x * targetParent.lossyScale.x, _spawnScale.y * targetParent.lossyScale.y, _multiplyZScaleByLinked ? _spawnScale.z * targetParent.lossyScale.x : _spawnScale.z), null), VFXSpawned);
            }
            _hits.Clear();
            // Hits are whatever overlaps the wedge's DamageArea collider under _contactFilter.
            if (Physics2D.OverlapCollider(_targetArea.DamageArea, _contactFilter, _hits) == 0)
            {
                return;
            }

            foreach (Collider2D hit in _hits)
            {
                if (hit.TryGetComponent(out IDamageable damageable))
                {
                    OnPreHit?.Invoke(hit.ClosestPoint(transform.position));
                    DoDamage(damageable);
                }
            }
        }
    }

    private void ActivateSnapArea()
    {
        StartCoroutine(SnapAnimation());
        // Hides the wedge that just fired before choosing the next.
        if (_targetArea.IsValid)
        {
            _targetArea.FullArea.SetActive(false);
            _targetArea.PreviewArea.transform.localScale = Vector2.zero;
        }

        foreach (SnapArea snapArea in _snapAreas)
        {
            // If no wedge contains the angle, _targetArea keeps the previous wedge.
            if (snapArea.AreaAngle.x < _targetAngle && snapArea.AreaAngle.y >= _targetAngle)
            {
                _targetArea = snapArea;
                break;
            }
        }
        // Re-arms the countdown for the next snap.
        _lifeTime += _initialLifeTime;

        if (_targetArea.IsValid)
        {
            // Kills any running tween so that two tweens do not drive preview scales at once.
            if (_scaleSequence != null)
            {
                _scaleSequence.Kill();
                _scaleSequence = null;
            }


            // The preview starts with zero x and z and grows to _goalScale over the time left
            // until the next snap, showing where the hit will land.
            _targetArea.PreviewArea.transform.localScale = Vector2.up;
            _targetArea.FullArea.SetActive(true);

            _scaleSequence = DOTween.Sequence();
            _scaleSequence.Append(_targetArea.PreviewArea.transform.DOScale(_goalScale, (float)_lifeTime));
        }
    }

    private IEnumerator SnapAnimation()
    {
        // The delay lines the snap frame up with the next expiry. With 1 s periods and 0.5 s to
        // the snap at speed 1.5, it waits 1 - 0.333 = 0.667 s, plays Snap, then waits 0.333 s
        // before the sound.
        float delay = (float)_initialLifeTime.GetSeconds();
        delay -= (float)_snapAnimationTimeUntilSnap.GetSeconds() / _animationSpeed;
        yield return new WaitForSeconds(delay);

        if (_animator != null)
        {
            _animator.Play(SNAP_ANIMATION, -1, 0);
        }
         
        yield return new WaitForSeconds((float)_snapAnimationTimeUntilSnap.GetSeconds() / _animationSpeed);
        if (!_onSnapSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onSnapSFX, transform.position);
        }
        yield return null;
    }

    protected virtual void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        _spawnedVFX = manuallyInitialized.GetComponent<VFXObject>();
    }

    private IEnumerator DestroySequence()
    {
        if (_animator != null)
        {
            _animator.Play(VANISH_ANIMATION, -1, 0);
        }
        if (_targetArea.IsValid)
        {
            _targetArea.FullArea.SetActive(false);
            _targetArea.PreviewArea.transform.localScale = Vector2.zero;
        }

        // DestroyDamage runs only after the vanish duration has passed, and the routine handle is
        // cleared just before it.
        yield return new WaitForBeatSeconds(_vanishDuration);
        _destroyRoutine = null;
        DestroyDamage();
    }

    public override void SoftDestroy()
    {
        base.SoftDestroy();

        // Only the most recent VFX from VFXSpawned is held, so only that one is stopped.
        if (_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }

        if (_centerCollider != null)
        {
            _centerCollider.enabled = false;
        }        
        if (_targetArea.IsValid)
        {
            _targetArea.FullArea.SetActive(false);
            _targetArea.PreviewArea.transform.localScale = Vector2.zero;
        }

        if (_inverseScaleTransform != null)
        {
            _inverseScaleTransform.localScale = Vector3.one; 
        }

        if (_destroyRoutine != null)
        {
            StopCoroutine(_destroyRoutine);
            _destroyRoutine = null;
        }

        // Back to -1, so the next lifetime expiry spawns the hand again.
        _targetAngle = 0;
        _tickBack = false;
        _activationCount = -1;
    }     
}
