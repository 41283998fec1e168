/*
 * Moves the enemy to a random point chosen so that it tends to end _minDistanceFromTarget away
 * from the target, then stands still, signals completion and starts the cooldown. StartAttack
 * computes the point once, hands it to EnemyMovement in MoveToPoint mode and subscribes
 * OnTargetReached. That handler, TryCancel and OnDestroy each unsubscribe, so a later arrival does
 * not complete the attack a second time.
 */
using UnityEngine;

public class EnemyMoveToArea : EnemyCooldownAttack
{
    [Header("Attack Parameters")]
    [SerializeField] protected float _minMoveDistance = 2;
    [SerializeField] protected float _maxMoveDistance = 20;
    [SerializeField] protected float _minDistanceFromTarget = 10;
    [SerializeField] protected EnemyMovement _movement;
    protected float _moveDistance;

    public override bool IsAvailable() => _cooldownRoutine == null;

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _movement.Initialize(new EnemyMoveContext(gameObject, GetTargetPosition(target.position), target));
        _movement.ChangeMovementType(EMovementPattern.MoveToPoint);
        _movement.OnTargetReached += OnTargetReached;
    }

    /// <summary>
    /// Picks a step length. If a full step toward the target still leaves it beyond the ring, it
    /// steps straight in; if a full step away still leaves it inside, it steps straight out.
    /// Otherwise it returns an intersection of the step circle around the enemy with the ring
    /// around the target.
    /// </summary>
    protected virtual Vector2 GetTargetPosition(Vector2 center)
    {
        _moveDistance = Random.Range(_minMoveDistance, _maxMoveDistance);

        float d = Vector2.Distance(transform.position, center);
        if (d > _minDistanceFromTarget + _moveDistance)
        {
            var moveToCenter = center - (Vector2)transform.position;
            var positionFarFromPlayer = (Vector2)transform.position + moveToCenter.normalized * _moveDistance;
            return positionFarFromPlayer;
        }

        if (d + _moveDistance < _minDistanceFromTarget)
        {
            var fleeFromCenter = (Vector2)transform.position - center;
            var positionCloseToPlayer = (Vector2)transform.position + fleeFromCenter.normalized * _moveDistance;
            return positionCloseToPlayer;
        }

        // Reached only when the step is at least the ring radius, since the flee branch catches
        // d=0 otherwise; it guards the divisions by d below.
        if (d == 0)
        {
            return transform.position;
        }

        // a is the distance along the enemy-to-target line to the chord joining the two
        // intersections, and h is the half-chord. Example: d=10, step 6, ring 10 gives a=36/20=1.8
        // and h=sqrt(36-3.24)≈5.72. The clamp keeps h real.
        float a = Mathf.Clamp((_moveDistance * _moveDistance - _minDistanceFromTarget * _minDistanceFromTarget + d * d) / (2 * d), -_moveDistance, _moveDistance);
        float h = Mathf.Sqrt(Mathf.Max(0f, _moveDistance * _moveDistance - a * a));

        float x0 = transform.position.x, y0 = transform.position.y;
        float x1 = center.x, y1 = center.y;
        float dx = x1 - x0, dy = y1 - y0;

        float x = x0 + a * dx / d, y = y0 + a * dy / d;

        // Takes the perpendicular offset h to one side of the line or the other, choosing one of
        // the two intersections at random.
        bool flipDirection = Random.Range(0, 2) != 0;
        return flipDirection ? new Vector2(x - h * dy / d, y + h * dx / d) : new Vector2(x + h * dy / d, y - h * dx / d);
    }

    protected void OnTargetReached()
    {
        _movement.OnTargetReached -= OnTargetReached;
        _movement.ChangeMovementType(EMovementPattern.StandStill);

        OnAttackComplete?.Invoke();
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
    }

    /// <summary>
    /// Unsubscribes before the shutdown check, so the movement component stops calling back into
    /// this component even during shutdown.
    /// </summary>
    protected virtual void OnDestroy()
    {
        _movement.OnTargetReached -= OnTargetReached;
        if (GameState.IsInShutdown)
            return;

        ForceCancel();
    }

    public override bool TryCancel()
    {
        _movement.OnTargetReached -= OnTargetReached;
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        return true;
    }

    public override bool IsInstant() => false;
}
