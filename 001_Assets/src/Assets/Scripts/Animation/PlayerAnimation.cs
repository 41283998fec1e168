/*
 * Drives the player's sprite animator. Awake caches components and subscribes to the weapon fired,
 * weapon locked and death events; OnDestroy removes these handlers. Each FixedUpdate sends
 * movement input, dash state, a one-step attack pulse, an optional timed-transition flag and
 * facing, and re-phases the idle cycle once per stay in Idle. Main-weapon fires and locks both
 * toggle the two-beat counter _currentBeat, which sets the phase of the attack and idle cycles. A
 * coroutine can fade a colour overlay in, and death moves the sprite onto a named layer.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(SpriteRenderer))]
public class PlayerAnimation : MonoBehaviour
{
    // Constants
    private const string DEATH_ANIMATION = "Dead";
    private const string MOVEMENT_X = "MovementX";
    private const string MOVEMENT_Y = "MovementY";
    private const string DASH = "IsDashing";
    private const string ATTACKING = "Attacking";
    private const string ATTACKED_LAST_BEAT = "AttackedLastBeat";
    private const string ANIMATION_SPEED = "AnimationSpeed";
    private const string CYCLE_OFFSET = "CycleOffset";
    private const string CYCLE_OFFSET_ATTACK = "CycleOffsetAttack";
    private const string TIMED_TRANSITION = "TimedTransition";
    private const string COLOUR_OVERLAY = "_ColourOverlay";

    private const int ANIMATION_BPM = 80;

    private const float IDLE_ANIMATION_BEAT_TIMING = 0.5f;
    private const float IDLE_ANIMATIONS_PER_BEAT = 0.5f;

    [SerializeField] private string _gameOverLayer = "UI";
    [SerializeField] private HeroMovement _playerMovement;
    [SerializeField] private PlayerSkills _playerSkills;
    [SerializeField] private Transform _rotationPivot;
    [SerializeField] private HeroHealth _health;
    [SerializeField] private Sprite _deadSprite;
    [SerializeField] private GameObject _deathAnimation;
    [SerializeField] private GameObject _winAnimation;
    [Range(0f, 1f)]
    [SerializeField] private float _attackTransitionTiming = 0.5f;
    [Range(0f, 0.5f)]
    [SerializeField] private float _attackTransitionRange = 0.1f;
    [SerializeField] private float _attackAnimationsPerBeat = 0.5f;

    [Space]
    [SerializeField] private bool _customAttackTransitionTiming;
    [SerializeField] private bool _multiBeatAttack;

    private float _animationSpeed = 1;

    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private MaterialPropertyBlock _propertyBlock;
    private Coroutine _colourRampRoutine;

    /// <summary>
    /// Cleared whenever the player leaves Idle, so the idle cycle is re-phased once each time Idle
    /// is entered again.
    /// </summary>
    private bool _idleIsSynced = false;
    private bool _isAttacking;

    /// <summary>
    /// Alternates between 0 and 1 on every main-weapon fire or lock, so consecutive beats pick
    /// opposite halves of a two-beat cycle.
    /// </summary>
    private int _currentBeat;
    private bool _attackedLastBeat;

    public bool IsFlipped
    {
        get
        {
            return _spriteRenderer.flipX;
        }
    }

    private bool ShouldEscapeAttackAnimation
    {
        get
        {
            // The elapsed beat fraction is 1 − TimeToNextBeatAbsolute / TimeBetweenBeats, and it
            // must lie strictly between timing − range and timing + range. With 0.5 and 0.1 and a
            // 0.5 s beat, this holds when 0.2 s < time-to-next < 0.3 s.
            return _attackedLastBeat && !_playerSkills.ShouldFireMainAttack && PaceController.Instance != null && PaceController.Instance.TimeToNextBeatAbsolute < PaceController.Instance.TimeBetweenBeats * (1 - (_attackTransitionTiming - _attackTransitionRange)) && PaceController.Instance.TimeToNextBeatAbsolute > PaceController.Instance.TimeBetweenBeats * (1 - (_attackTransitionTiming + _attackTransitionRange));
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _propertyBlock = new MaterialPropertyBlock();

        // These subscriptions use serialized references, so _playerSkills and _health must be
        // assigned before Awake runs.
        _playerSkills.OnWeaponFired += OnWeaponFire;
        _playerSkills.OnWeaponLocked += OnWeaponLocked;

        _health.OnDeath += OnDeath;
    }

    private void Start()
    {
        // Copies the camera rotation once at start; later camera rotation changes are not followed
        // here.
        _rotationPivot.rotation = MainCamera.Instance.CameraRotationQuaternion;

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged += OnBPMChanged;

            if (PaceController.Instance.BPM != 0)
            {
                _animationSpeed = PaceController.Instance.BPM / (float)ANIMATION_BPM;
                _animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
            }
        }
    }

    private void OnDestroy()
    {
        _playerSkills.OnWeaponFired -= OnWeaponFire;
        _playerSkills.OnWeaponLocked -= OnWeaponLocked;

        _health.OnDeath -= OnDeath;

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= OnBPMChanged;
        }
    }

    private void OnDeath(GameObject lastOrigin)
    {
        if (!string.IsNullOrEmpty(_gameOverLayer))
        {
            // Only the sprite's own GameObject changes layer. An empty layer name leaves the layer
            // as it is.
            _spriteRenderer.gameObject.layer = LayerMask.NameToLayer(_gameOverLayer);
        }
    }

    public void DoColourRamp(float duration = 1, bool unscaled = true)
    {
        // Further calls are ignored while a ramp is running; ColourRamp clears the handle when it
        // finishes.
        if (_colourRampRoutine == null)
        {
            _colourRampRoutine = StartCoroutine(ColourRamp(duration, unscaled));
        }
    }

    public void PlayDeathAnimation()
    {
        _deathAnimation.SetActive(true);
    }

    public void StopDeathAnimation()
    {
        _deathAnimation.SetActive(false);
    }

    public void PlayWinAnimation()
    {
        _winAnimation.SetActive(true);
    }

    public void StopWinAnimation()
    {
        _winAnimation.SetActive(false);
    }

    private IEnumerator ColourRamp(float duration = 1, bool unscaled = true)
    {
        float elapsed = 0;

        // Only alpha changes, written through the property block. For example, with a duration of
        // 2 and elapsed time 0.5, alpha is 0.25. A duration of 0 or less writes nothing.
        var startColour = _spriteRenderer.material.GetColor(COLOUR_OVERLAY);

        while (elapsed < duration)
        {
            elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            startColour.a = elapsed / duration;

            _propertyBlock.SetColor(COLOUR_OVERLAY, startColour);
            _spriteRenderer.SetPropertyBlock(_propertyBlock);

            yield return null;
        }

        _colourRampRoutine = null;
    }

    private void OnBPMChanged(int BPM)
    {
        if (BPM != 0)
        {
            _animationSpeed = BPM / (float)ANIMATION_BPM;
            _animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
        }
    }

    private void OnWeaponLocked(bool mainWeapon, PlayerActive weapon)
    {
        // A main-weapon lock ends the attack streak but still toggles the beat parity, so the
        // phase stays aligned whether or not the beat was attacked.
        if (mainWeapon)
        {
            _attackedLastBeat = false;

            if (_multiBeatAttack)
            {
                _animator.SetBool(ATTACKED_LAST_BEAT, _attackedLastBeat);
            }

            _currentBeat++;
            _currentBeat %= 2;
        }   
    }

    private void OnWeaponFire(bool mainWeapon, PlayerActive weapon)
    {
        if (mainWeapon)
        {
            _isAttacking = true;
            _animator.SetBool(ATTACKING, _isAttacking);

            // Only the first attack of a streak sets the attack offset. With parity 1 and 0.5
            // animations per beat, it starts at 0.5, the second half of the cycle, and later
            // attacks let the cycle run on.
            if (_multiBeatAttack && !_attackedLastBeat)
            {
                _animator.SetFloat(CYCLE_OFFSET_ATTACK, _currentBeat * _attackAnimationsPerBeat);
            }

            _attackedLastBeat = true;

            if (_multiBeatAttack)
            {
                _animator.SetBool(ATTACKED_LAST_BEAT, _attackedLastBeat);
            }

            _currentBeat++;
            _currentBeat %= 2;
        }
    }

    private void SyncIdleToBeat()
    {
        if (!_idleIsSynced && PaceController.Instance != null)
        {
            // Gives half a cycle per beat, plus half a cycle on odd parity, wrapped once. For
            // example, 0.5 + 0.5 × 0.25/0.5 + 0.5 = 1.25, which wraps to 0.25.
            float animationCounter = IDLE_ANIMATION_BEAT_TIMING + 0.5f * (PaceController.Instance.TimeSinceLastBeat / PaceController.Instance.TimeBetweenBeats);
            animationCounter += _currentBeat * 0.5f;

            if (animationCounter > 1)
            {
                animationCounter -= 1;
            }

            _animator.SetFloat(CYCLE_OFFSET, animationCounter);

            _idleIsSynced = true;
        }
    }

    private void FixedUpdate()
    {
        var moveDirection = _playerMovement.MoveInputValue.normalized;

        _animator.SetFloat(MOVEMENT_X, moveDirection.x);
        _animator.SetFloat(MOVEMENT_Y, moveDirection.y);

        _animator.SetBool(DASH, (_playerMovement.MoveState == MovementState.Dash));

        if (_isAttacking)
        {
            // Attacking stays true for one FixedUpdate only, so a fire acts as a single-step
            // pulse.
            _isAttacking = !_isAttacking;
            _animator.SetBool(ATTACKING, _isAttacking);
        }

        if (_customAttackTransitionTiming && _attackedLastBeat)
        {
            // False inside the escape window and true outside it, and updated only while the
            // attack streak lasts.
            _animator.SetBool(TIMED_TRANSITION, !(ShouldEscapeAttackAnimation));
        }

        // During a dash, a nonzero dash x sets facing. Otherwise move input sets it, and zero x
        // keeps the last facing.
        if (_playerMovement.MoveState == MovementState.Dash && _playerMovement.DashDirection.x != 0)
        {
            _spriteRenderer.flipX = _playerMovement.DashDirection.x > 0;
        }
        else if (moveDirection.x != 0)
        {
            _spriteRenderer.flipX = moveDirection.x > 0;
        }

        if (_playerMovement.MoveState == MovementState.Idle)
        {
            SyncIdleToBeat();
        }
        else
        {
            _idleIsSynced = false;
        }
    }
}
