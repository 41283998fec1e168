/*
 * Animates a projectile sprite. Awake caches components, Start subscribes to tempo changes and
 * sets AnimationSpeed to BPM / 80, and OnDestroy unsubscribes. Each FixedUpdate, unless rotation
 * is locked, flips the sprite by the projectile's horizontal direction, mirrors an attached
 * transform on each change of facing, and can replace the sprite's world rotation with one taken
 * from the camera. SetMirror sets facing directly and shares the _isFlipped record with
 * FixedUpdate.
 */
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(SpriteRenderer))]
public class ProjectileAnimation : MonoBehaviour
{
    // Constants
    protected const string ANIMATION_SPEED = "AnimationSpeed";

    protected const int ANIMATION_BPM = 80;

    [SerializeField] protected Projectile _projectile;
    [Tooltip("If true faces to the player, if false faces in movement direction")]
    [SerializeField] protected bool _flipToMoveDirection = true;
    [SerializeField] protected bool _counteractProjectileRotation = true;
    [SerializeField] protected bool _alignWithCameraView = true;
    [Tooltip("Usually for nozzles")]
    [SerializeField] protected Transform _objectToAlignWithSprite;
    /// <summary>
    /// Records whether the aligned object's local x is negated, so it is mirrored once for each
    /// facing change.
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

    public bool LockRotation { get; set; } = false;

    protected virtual void Awake()
    {
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected virtual void Start()
    {
        // Unlike OnDestroy, this does no null check, so PaceController.Instance must exist when
        // Start runs.
        PaceController.Instance.OnBPMChanged += OnBPMChanged;
        _animator.SetFloat(ANIMATION_SPEED, PaceController.Instance.BPM / (float)ANIMATION_BPM);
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
        if (_projectile && !LockRotation)
        {
            Vector2 moveDirection = _projectile.MoveDirection.normalized;

            if (_flipToMoveDirection)
            {
                // Moving right flips the sprite; an x of 0 or less leaves it unflipped.
                _spriteRenderer.flipX = moveDirection.x > 0;

                if (_objectToAlignWithSprite != null && _spriteRenderer.flipX != _isFlipped)
                {
                    _objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1,
                    _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);

                    _isFlipped = !_isFlipped;
                }
            }

            // Overwrites the world rotation each step, so rotation applied to the projectile root
            // does not reach the sprite. Without a MainCamera instance, the rotation is left as it
            // is.
            if (_counteractProjectileRotation)
            {
                if (MainCamera.Instance != null && _alignWithCameraView)
                {
                    transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up) * MainCamera.Instance.CameraRotationQuaternion;
                }
                else if (MainCamera.Instance != null)
                {
                    transform.rotation = MainCamera.Instance.CameraRotationQuaternion;
                }
            }
        }
    }

    private void OnBPMChanged(int BPM)
    {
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

    /// <summary>
    /// Unlike EnemyAnimation, there is no option to restart from the first frame.
    /// </summary>
    public virtual void PlayAnimation(string animationName)
    {
        _animator.Play(animationName);
    }

    public virtual void SetAnimationUpdate(bool Realtime)
    {
        if (Realtime)
        {
            _animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        }
        else
        {
            _animator.updateMode = AnimatorUpdateMode.Normal;
        }
    }

    public virtual void SetMirror(bool mirror)
    {
        // Needs Awake to have run, because _spriteRenderer is not looked up here. There is no
        // facing inversion either.
        _spriteRenderer.flipX = mirror;

        if (_spriteRenderer.flipX != _isFlipped)
        {
            if (_objectToAlignWithSprite != null)
            {
                _objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1,
                _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);
            }

            _isFlipped = !_isFlipped;
        }
    }
}
