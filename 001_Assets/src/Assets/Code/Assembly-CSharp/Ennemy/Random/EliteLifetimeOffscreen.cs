/*
 * When the base lifetime would destroy an offscreen elite that was not killed, this moves its
 * linked movement instead. The new point is _spawnDistance from the hero, at an angle biased
 * towards the hero's move input. Without a linked movement, the base destroy runs.
 */
using UnityEngine;
public class EliteLifetimeOffscreen : LifetimeOffscreen
{
    [SerializeField]
    [Header("Elite Paramters")]
    private float _spawnDistance = 20f;
    [SerializeField]
    [Range(0f, 1f)]
    private float _bias = 0.2f;
    [SerializeField]
    private float _minimalSqrMagnitude = 0.01f;
    [SerializeField]
    private EnemyMovement _linkedMovement;
    private HeroMovement _playerMovement;
    private float _calculatedBias;
    protected override void Awake()
    {
        base.Awake();
        if (Hero.Instance != null)
        {
            _playerMovement = Hero.Instance.HeroMovement;
        }
        // This is the half-width in radians of the random angle window. A bias of 0.2 gives 0.8π
        // (±144°), a bias of 1 gives exactly the move direction, and a bias of 0 gives a full
        // circle.
        _calculatedBias = Mathf.PI * (1f - _bias);
    }
    protected override void DestroyNotKilled()
    {
        if (_linkedMovement != null)
        {
            _linkedMovement.SetPosition(GetPositionBiasedAtDistance());
        }
        else
        {
            base.DestroyNotKilled();
        }
    }
    private Vector2 GetPositionBiasedAtDistance()
    {
        if (_playerMovement == null)
        {
            if (Hero.Instance != null)
            {
                _playerMovement = Hero.Instance.HeroMovement;
            }
            else
            {
                // With no hero, the base destroy runs and the current position is returned, which
                // the caller still passes to SetPosition.
                base.DestroyNotKilled();
                return transform.position;
            }
        }
        float angle = 0f;
        // When the move input is below the threshold, as when the hero stands still, any angle
        // around the hero is equally likely.
        if (_minimalSqrMagnitude > _playerMovement.MoveInputValue.sqrMagnitude)
        {
            angle = Random.Range(0f, Mathf.PI * 2f);
        }
        else
        {
            // SignedAngle gives degrees in [-180,180] from the right axis, converted here to
            // radians to match the cos/sin below.
            float moveAngle = Vector2.SignedAngle(Vector2.right, _playerMovement.MoveInputValue.normalized) * Mathf.Deg2Rad;
            angle = Random.Range(moveAngle - _calculatedBias, moveAngle + _calculatedBias);
        }
        return new Vector2(Mathf.Cos(angle) * _spawnDistance, Mathf.Sin(angle) * _spawnDistance) + (Vector2)Hero.Instance.transform.position;
    }
}
