/*
 * Summoned projectile that fills in missing stats and targets before the base projectile
 * initializes. It counts each summon and reports its death to the hero's skills. While launched,
 * it searches again for the nearest enemy whenever its target is missing or inactive. It switches
 * the targeting type to StayAtPosition when no enemy is found and a target is required. Its
 * movement direction drives the animator and mirrors the sprite.
 */
using UnityEngine;

public class SpeggProjectile : Projectile
{
	[Space]
	[Header("Spegg Projectile Parameters")]
	[SerializeField]
	protected Animator _animator;

	[SerializeField]
	protected SpriteRenderer _spriteRenderer;

	[SerializeField]
	protected Transform _objectToAlignWithSprite;

	[Header("FallBackStats")]
	[SerializeField]
	protected InitialStats _fallbackStats;

	[SerializeField]
	protected float _targetingRange = 10f;

	protected const string MOVEMENT_X = "MovementX";

	protected const string MOVEMENT_Y = "MovementY";

	protected bool _isFlipped;

	protected EProjectileTargeting _stashedTargetingType;

	protected EProjectileTargeting _startedTargetingType;

	public override void EarlyInitialize(InitializationContext context)
	{
		// The context is modified before base.EarlyInitialize so the base reads the fallback stats
		// and the chosen target.
		if (context is ProjectileContext projectileContext)
		{
			if (projectileContext.LinkedStats == null)
			{
				projectileContext.LinkedStats = _fallbackStats;
			}
			if (projectileContext.Target == null)
			{
				projectileContext.Target = GetClosestTarget(projectileContext.Position);
				if (projectileContext.Target != null)
				{
					// The target position is only filled in when a target was found nearby.
					projectileContext.TargetPosition = projectileContext.Target.position;
				}
			}
		}
		base.EarlyInitialize(context);
		// Paired with SummonDied in SoftDestroy, so every summon reports one spawn and one death.
		StatisticsHelper.AddInt("SpeggsSummoned", 1, isTracked: true);
		if (Hero.Instance != null)
		{
			Hero.Instance.PlayerSkills.SummonSpawned();
		}
		// Recorded after base initialization, and SoftDestroy restores it.
		_startedTargetingType = _targetingType;
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		if (Hero.Instance != null)
		{
			Hero.Instance.PlayerSkills.SummonDied();
		}
		// Invalid marks that nothing is stashed, so FixedUpdate has nothing to put back.
		_stashedTargetingType = EProjectileTargeting.Invalid;
		_targetingType = _startedTargetingType;
	}

	protected override void FixedUpdate()
	{
		if (_launched)
		{
			// A type stashed on an earlier step is written back before the target is checked.
			if (_stashedTargetingType != EProjectileTargeting.Invalid)
			{
				_targetingType = _stashedTargetingType;
				_stashedTargetingType = EProjectileTargeting.Invalid;
			}
			// Searches again only when the target is gone or inactive in the hierarchy.
			if (_target == null || !_target.gameObject.activeInHierarchy)
			{
				_target = GetClosestTarget(base.transform.position);
				if (_target == null && RequiresTarget)
				{
					_stashedTargetingType = _targetingType;
					_targetingType = EProjectileTargeting.StayAtPosition;
				}
				else if (_target != null && RequiresTarget)
				{
					_stashedTargetingType = _targetingType;
					_targetingType = _startedTargetingType;
				}
			}
		}
		base.FixedUpdate();
	}

	protected override void CalculateMoveDirection()
	{
		base.CalculateMoveDirection();
		if (!(_animator == null) && !(_spriteRenderer == null))
		{
			// The sprite faces right when moving right. The aligned child's x is mirrored only
			// when the flip state changes, and _isFlipped tracks that state so repeated frames do
			// not flip it back.
			_spriteRenderer.flipX = 0f < _moveDirection.x;
			if (_objectToAlignWithSprite != null && _spriteRenderer.flipX != _isFlipped)
			{
				_objectToAlignWithSprite.localPosition = new Vector3(_objectToAlignWithSprite.localPosition.x * -1f, _objectToAlignWithSprite.localPosition.y, _objectToAlignWithSprite.localPosition.z);
				_isFlipped = !_isFlipped;
			}
			_animator.SetFloat("MovementX", _moveDirection.x);
			_animator.SetFloat("MovementY", _moveDirection.y);
		}
	}

	protected Transform GetClosestTarget(Vector2 position)
	{
		// Compares squared distances to avoid square roots, and returns null when no enemy
		// collider is in range.
		Collider2D[] targets = Physics2D.OverlapCircleAll(position, _targetingRange, _enemyLayer);
		GameObject closest = null;
		float closestSqrDistance = float.MaxValue;
		foreach (Collider2D collider2D in targets)
		{
			float sqrMagnitude = (collider2D.transform.position - base.transform.position).sqrMagnitude;
			if (sqrMagnitude < closestSqrDistance)
			{
				closestSqrDistance = sqrMagnitude;
				closest = collider2D.gameObject;
			}
		}
		if (closest == null)
		{
			return null;
		}
		return closest.transform;
	}
}
