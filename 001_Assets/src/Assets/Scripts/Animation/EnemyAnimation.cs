/*
 * Drives an enemy sprite's animator. Awake caches the Animator and SpriteRenderer. Start
 * subscribes to tempo changes and sets AnimationSpeed to BPM / 80, and OnDestroy unsubscribes.
 * Each FixedUpdate flips the sprite toward the hero or along the movement direction, mirrors an
 * attached transform to match, and sends the normalized movement direction to the animator.
 * _isFlipped is shared between FixedUpdate and SetMirror, so attached transforms are mirrored once
 * for each change of facing.
 */
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(SpriteRenderer))]
public class EnemyAnimation : MonoBehaviour
{
    // Constants
    protected const string MOVEMENT_X = "MovementX";
    protected const string MOVEMENT_Y = "MovementY";
    protected const string LAST_MOVEMENT_X = "LastMovementX";
    protected const string LAST_MOVEMENT_Y = "LastMovementY";
    protected const string ANIMATION_SPEED = "AnimationSpeed";
    protected const string CYCLE_OFFSET = "CycleOffset";

    /// <summary>
    /// Tempo at which clips play at speed 1. AnimationSpeed is BPM divided by this, so 120 BPM
    /// gives 1.5.
    /// </summary>
    protected const int ANIMATION_BPM = 80;

    [Tooltip("If true faces to the player, if false faces in movement direction")]
    [SerializeField] protected bool _facePlayer = true;
    [SerializeField] protected EnemyMovement _enemyMovement;
    [Tooltip("Completely inverts the facing direction normally used at all times")]
    [SerializeField] protected bool _invertFacing;
    [SerializeField] protected bool _trackLastViableInput;
    [SerializeField] protected bool _randomAnimationStartPoint = true;
    [Tooltip("Usually for nozzles")]
    [SerializeField] protected Transform _objectToAlignWithSprite;
    [SerializeField] protected Transform _secondObjectToAlignWithSprite;
    protected Vector2 _initialScale = Vector2.one;

    /// <summary>
    /// Records whether the aligned objects' local x is currently negated. It is compared against
    /// flipX so that a mirror happens only when facing changes, not on every step.
    /// </summary>
    protected bool _isFlipped = false;

    protected Animator _animator;
    protected SpriteRenderer _spriteRenderer;

    public SpriteRenderer SpriteRenderer
    {
        get
        {
            return _spriteRenderer;
        }
    }

    public bool FacePlayer { 
        get
        {
            return _facePlayer;
        }
        set
        {
            _facePlayer = value;
        }
    }

    /// <summary>
    /// While true, FixedUpdate leaves flipX and the aligned object untouched, but movement
    /// parameters are still sent.
    /// </summary>
    public bool LockRotation { get; set; } = false;

    protected virtual void Awake()
    {
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();

        _initialScale = _spriteRenderer.transform.localScale;
    }

    protected virtual void Start()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged += OnBPMChanged;
            _animator.SetFloat(ANIMATION_SPEED, PaceController.Instance.BPM / (float)ANIMATION_BPM);
        }
    }

    /// <summary>
    /// Runs on every enable, so a reactivated enemy starts at a new random phase each time.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (_randomAnimationStartPoint && _animator != null)
        {
            _animator.SetFloat(CYCLE_OFFSET, Random.Range(0f, 1f));
        }
    }

    private void OnDestroy()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= OnBPMChanged;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (Hero.Instance != null && !LockRotation)
        {
            if (_facePlayer)
            {
                // Comparison binds tighter than ^, so this reads (left of the hero) xor
                // _invertFacing. Without inversion, the sprite flips when the hero is to its
                // right.
                _spriteRenderer.flipX = transform.position.x < Hero.Instance.transform.position.x ^ _invertFacing;

                // Bool != is itself xor, so this is flipX xor _isFlipped xor _invertFacing. It is
                // true only when the sprite's facing differs from what _isFlipped records.
                if (_objectToAlignWithSprite != null && _spriteRenderer.flipX != _isFlipped ^ _invertFacing)
                {
                    _objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1,
                    _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);

                    _isFlipped = !_isFlipped;
                }
            }
            else
            {
                Vector2 moveDirection = _enemyMovement.MoveDirection.normalized;

                // Only x > 0 flips the sprite, so a stationary enemy (x = 0) returns to unflipped
                // rather than keeping its last facing.
                _spriteRenderer.flipX = moveDirection.x > 0 ^ _invertFacing;

                if (_objectToAlignWithSprite != null && _spriteRenderer.flipX != _isFlipped ^ _invertFacing)
                {
                    _objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1,
                    _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);

                    _isFlipped = !_isFlipped;
                }
            }
        }

        if (_enemyMovement)
        {
            // Sent every step, even while LockRotation holds or no hero exists.
            var moveDirection = _enemyMovement.MoveDirection.normalized;

            _animator.SetFloat(MOVEMENT_X, moveDirection.x);
            _animator.SetFloat(MOVEMENT_Y, moveDirection.y);

            // Keeps the last nonzero heading in separate parameters, so the animator still has a
            // direction after the enemy stops.
            if (_trackLastViableInput && moveDirection != Vector3.zero)
            {
                _animator.SetFloat(LAST_MOVEMENT_X, moveDirection.x);
                _animator.SetFloat(LAST_MOVEMENT_Y, moveDirection.y);
            }
        }
    }

    private void OnBPMChanged(int BPM)
    {
        // Same BPM / 80 ratio as Start, recomputed on each tempo-change event.
        _animator.SetFloat(ANIMATION_SPEED, BPM / (float)ANIMATION_BPM);
    }

    public virtual void SetAnimations(bool enabled)
    {
        _animator.enabled = enabled;
    }

    public virtual void SetAnimationBool(string parameter, bool value)
    {
        _animator.SetBool(parameter, value);
    }

    public virtual void SetAnimationFloat(string parameter, float value)
    {
        _animator.SetFloat(parameter, value);
    }

    public virtual void PlayAnimation(string animationName, bool forceStart = false)
    {
        if (forceStart)
        {
            // Normalized time 0 starts the state from its first frame. Layer -1 targets the first
            // layer holding a state of that name.
            _animator.Play(animationName, -1, 0);
        }
        else
        {
            _animator.Play(animationName);
        }
    }

    public virtual void SetAnimationUpdate(bool Realtime)
    {
        if (Realtime)
        {
            // Unscaled time keeps the animation running while Time.timeScale is 0.
            _animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        }
        else
        {
            _animator.updateMode = AnimatorUpdateMode.Normal;
        }
    }

    /// <summary>
    /// Sets facing directly, then mirrors both aligned objects when facing changes. Because the
    /// renderer is looked up on demand, this can be called before Awake.
    /// </summary>
    public virtual void SetMirror(bool mirror)
    {
        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        _spriteRenderer.flipX = mirror ^ _invertFacing;

        if (_spriteRenderer.flipX != _isFlipped ^ _invertFacing)
        {
            if (_objectToAlignWithSprite != null)
            {
                _objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1,
                _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);
            }

            if (_secondObjectToAlignWithSprite != null)
            {
                _secondObjectToAlignWithSprite.localPosition = new Vector3(_secondObjectToAlignWithSprite.localPosition.x * -1,
                _secondObjectToAlignWithSprite.localPosition.y, _secondObjectToAlignWithSprite.localPosition.z);
            }

            _isFlipped = !_isFlipped;
        }
    }
}
