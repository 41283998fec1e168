/*
 * Moves the enemy to a random point within a random radius of the target's position, stands still
 * on arrival, signals completion and starts the cooldown. The movement context gets no target
 * transform, so the point is fixed when the attack starts. OnTargetReached unsubscribes itself, so
 * one arrival completes one attack.
 */
using UnityEngine;

public class EnemyMoveToPoint : EnemyCooldownAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private float _minMoveDistance = 2;
    [SerializeField] private float _maxMoveDistance = 20; 
    [SerializeField] private EnemyMovement _movement;
    private float _moveDistance;

    public override bool IsAvailable() => _cooldownRoutine == null;

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _movement.Initialize(new EnemyMoveContext(gameObject, GetTargetPosition(target.position), null));
        _movement.ChangeMovementType(EMovementPattern.MoveToPoint);
        _movement.OnTargetReached += OnTargetReached;
    }

    private Vector2 GetTargetPosition(Vector2 center)
    {
        _moveDistance = Random.Range(_minMoveDistance, _maxMoveDistance);

        // insideUnitCircle gives a point in the unit disk, so the result lies up to _moveDistance
        // from center. For example, (0.5, 0) with a distance of 10 lands 5 units to the right.
        return Random.insideUnitCircle * _moveDistance + center;
    }

    private void OnTargetReached()
    {
        _movement.OnTargetReached -= OnTargetReached;
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        OnAttackComplete?.Invoke();
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
    }

    private void OnDestroy()
    {
        _movement.OnTargetReached -= OnTargetReached;
        if (GameState.IsInShutdown)
            return;
    }

    public override bool TryCancel()
    {
        _movement.OnTargetReached -= OnTargetReached;
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        return true;
    }

    public override bool IsInstant() => false;
}
