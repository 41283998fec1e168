/*
 * Controls a boss that flees the hero and teleports to a random point around the boss fight
 * position, on the side away from the hero. Two trigger colliders drive it: the hero entering the
 * near zone starts a timer and switches the boss to moving away, and an obstacle entering while it
 * flees starts a "stuck" timer. Leaving either zone cancels its timer. Update counts both timers
 * down with a shared cooldown, and when one runs out the boss vanishes, moves, reappears, and is
 * held still by a zero speed intensity until the appear wait ends.
 */
using FMODUnity;
using UnityEngine;
public class ConquestMovement : EnemyMovement
{
    [SerializeField]
    [Header("Conquest parameters")]
    private Vector2 _teleportRangeFromCenter = new Vector2(5f, 10f);
    [SerializeField]
    private BeatSecondVariable _teleportCooldown = new BeatSecondVariable(10f);
    [SerializeField]
    private BeatSecondVariable _timeUntilTeleportNearPlayer = new BeatSecondVariable(10f);
    [SerializeField]
    private BeatSecondVariable _timeUntilTeleportWhenStuck = new BeatSecondVariable(10f);
    [SerializeField]
    [Range(0f, 15f)]
    private float _teleportAngle = 10f;
    [SerializeField]
    private BeatSecondVariable _teleportVanishDuration = new BeatSecondVariable(1f);
    [SerializeField]
    private BeatSecondVariable _teleportAppearDuration = new BeatSecondVariable(1f);
    [SerializeField]
    private EventCollider _playerNearbyCollider;
    [SerializeField]
    private EventCollider _obstacleNearbyCollider;
    [SerializeField]
    [Header("Animation parameters")]
    private EnemyAnimation _enemyAnimation;
    [SerializeField]
    protected PoolableObjectReference _onAppearVanishVFX;
    [SerializeField]
    protected Transform _parent;
    [SerializeField]
    protected Vector2 _spawnOffset = Vector2.zero;
    [SerializeField]
    protected Vector3 _spawnScale = Vector3.one;
    [SerializeField]
    protected bool _multiplyZScaleByParent;
    [SerializeField]
    protected bool _ignoreRotation;
    [SerializeField]
    protected EventReference _onVanishSFX;
    [SerializeField]
    protected EventReference _onAppearSFX;
    protected VFXObject _spawnedVFX;
    /// <summary>
    /// Each of these three timers is inactive at -1 and counts down in Update only while positive.
    /// </summary>
    private float _timeUntilPlayerTeleport = -1f;
    private float _timeUntilEnvironmentTeleport = -1f;
    private float _currentTeleportCooldown = -1f;
    private Coroutine _teleportRoutine;
    private const string VANISH_ANIMATION = "Vanish";
    private const string APPEAR_ANIMATION = "Appear";
    protected override void Awake()
    {
        base.Awake();
        _playerNearbyCollider.OnTriggerEnter += OnPlayerNearby;
        _playerNearbyCollider.OnTriggerExit += OnPlayerLeft;
        _obstacleNearbyCollider.OnTriggerEnter += OnObstacleNearby;
        _obstacleNearbyCollider.OnTriggerExit += OnObstacleLeft;
    }
    private void Update()
    {
        // The cooldown is set when a teleport starts, so it is measured from the start of the
        // vanish.
        if (_currentTeleportCooldown > 0f)
        {
            _currentTeleportCooldown -= Time.deltaTime;
        }
        if (_timeUntilEnvironmentTeleport > 0f)
        {
            _timeUntilEnvironmentTeleport -= Time.deltaTime;
            // Once a timer reaches zero it stops counting, even when the cooldown blocked the
            // teleport. It only fires again after a trigger-enter handler gives it a new value.
            if (_timeUntilEnvironmentTeleport <= 0f && _currentTeleportCooldown < 0f)
            {
                Teleport();
            }
        }
        if (_timeUntilPlayerTeleport > 0f)
        {
            _timeUntilPlayerTeleport -= Time.deltaTime;
            if (_timeUntilPlayerTeleport <= 0f && _currentTeleportCooldown < 0f)
            {
                Teleport();
            }
        }
    }
    protected override void OnDestroy()
    {
        _playerNearbyCollider.OnTriggerEnter -= OnPlayerNearby;
        _playerNearbyCollider.OnTriggerExit -= OnPlayerLeft;
        _obstacleNearbyCollider.OnTriggerEnter -= OnObstacleNearby;
        _obstacleNearbyCollider.OnTriggerExit -= OnObstacleLeft;
    }
    private void Teleport()
    {
        // While a teleport routine is running, further requests are ignored, so two teleports
        // never overlap.
        if (!(Hero.Instance == null) && _teleportRoutine == null)
        {
            _teleportRoutine = StartCoroutine(TeleportRoutine());
        }
    }
    private System.Collections.IEnumerator TeleportRoutine()
    {
        _currentTeleportCooldown = _teleportCooldown.GetSeconds();
        // Points from the hero towards the fight centre, so the landing point lies past the centre
        // on the side away from the hero. It is taken before the vanish wait, so hero movement
        // during the vanish has no effect.
        Vector2 teleportDirection = BossSpawner.Instance.BossFightPosition - (Vector2)Hero.Instance.transform.position;
        _enemyAnimation.PlayAnimation("Vanish", forceStart: false);
        _enemyAnimation.LockRotation = true;
        SpawnTeleportFX(_onVanishSFX);
        // Zero speed keeps the boss in place through both waits. It is set back to 1 when the
        // routine ends or in SoftDestroy.
        base.SpeedIntensity = 0f;
        yield return new WaitForBeatSeconds(_teleportVanishDuration);
        float angleDeviation = Random.Range(0f - _teleportAngle, _teleportAngle);
        // Example: centre (0,0), hero at (3,0), so the direction is (-3,0). A deviation of 10° and
        // a distance of 7 put the boss near (-6.89,-1.22). A zero direction stays zero after
        // Unity's Normalize, so the boss lands on the centre.
        teleportDirection = Quaternion.Euler(0f, 0f, angleDeviation) * teleportDirection;
        teleportDirection.Normalize();
        float distance = Random.Range(_teleportRangeFromCenter.x, _teleportRangeFromCenter.y);
        base.transform.position = teleportDirection * distance + BossSpawner.Instance.BossFightPosition;
        _enemyAnimation.PlayAnimation("Appear", forceStart: false);
        SpawnTeleportFX(_onAppearSFX);
        if (_targetTransform != null)
        {
            // Mirroring is on when the target is to the right of the new position, so the boss
            // reappears facing it.
            _enemyAnimation.SetMirror(_targetTransform.position.x - base.transform.position.x > 0f);
        }
        yield return new WaitForBeatSeconds(_teleportAppearDuration);
        _enemyAnimation.LockRotation = false;
        _teleportRoutine = null;
        base.SpeedIntensity = 1f;
    }
    private void SpawnTeleportFX(EventReference sfxRef)
    {
        if (_onAppearVanishVFX != null)
        {
            Vector3 scaleToUse = _spawnScale;
            // When the flag is set and a parent exists, the z scale is multiplied by the parent's
            // local x scale.
            if (_multiplyZScaleByParent && _parent != null)
            {
                scaleToUse.z *= _parent.localScale.x;
            }
            // Without a parent the effect spawns at the boss's world position, and with a parent
            // at _spawnOffset. With _ignoreRotation set, its rotation is identity.
            PooledObjects.Instance.AcquireObject(_onAppearVanishVFX, new VFXContext(base.gameObject, (_parent == null) ? base.transform.position : ((Vector3)_spawnOffset), _ignoreRotation ? Quaternion.identity : base.transform.rotation, scaleToUse, _parent));
        }
        if (!sfxRef.IsNull)
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxRef, base.transform.position);
        }
    }
    private void OnPlayerNearby(Collider2D other)
    {
        // The timer is only set when inactive, so repeated enters while the hero stays close do
        // not restart the countdown.
        if (_timeUntilPlayerTeleport < 0f)
        {
            _timeUntilPlayerTeleport = _timeUntilTeleportNearPlayer.GetSeconds();
        }
        if (_movementPattern != EMovementPattern.MoveAwayFromTarget)
        {
            ChangeMovementType(EMovementPattern.MoveAwayFromTarget);
        }
    }
    private void OnPlayerLeft(Collider2D other)
    {
        if (_timeUntilPlayerTeleport >= 0f)
        {
            _timeUntilPlayerTeleport = -1f;
        }
        if (_movementPattern == EMovementPattern.MoveAwayFromTarget)
        {
            ChangeMovementType(EMovementPattern.StandStill);
        }
    }
    private void OnObstacleNearby(Collider2D other)
    {
        // A stuck timer only starts while the boss is fleeing. Obstacles met while standing still
        // are ignored.
        if (_timeUntilEnvironmentTeleport < 0f && _movementPattern == EMovementPattern.MoveAwayFromTarget)
        {
            _timeUntilEnvironmentTeleport = _timeUntilTeleportWhenStuck.GetSeconds();
        }
    }
    private void OnObstacleLeft(Collider2D other)
    {
        if (_timeUntilEnvironmentTeleport >= 0f)
        {
            _timeUntilEnvironmentTeleport = -1f;
        }
    }
    public override void SoftDestroy()
    {
        base.SoftDestroy();
        // A teleport interrupted here could leave speed at zero, so the base speed is restored.
        base.SpeedIntensity = 1f;
    }
}
