/*
 * When the projectile reports reaching its target, spawns a pooled object with the stats of the
 * stored DamageContext. In AOE mode the spawned object explodes at once. Otherwise it is spawned
 * as a projectile aimed along a computed direction and then launched. The members are virtual so
 * subclasses can change the spawn or the follow-up.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class SpawnOnTargetReached : MonoBehaviour, IUseManualInitialization
{
	[SerializeField]
	protected PoolableObjectReference _objectToSpawn;

	[SerializeField]
	protected bool _isAOE = true;

	protected Projectile _projectile;

	protected InitializationContext _initializationContext;

	public virtual void EarlyInitialize(InitializationContext context)
	{
		_initializationContext = context;
	}

	public virtual void Initialize(InitializationContext context)
	{
	}

	public virtual void LateInitialize(InitializationContext context)
	{
	}

	public virtual void PrepareForUsage()
	{
		_initializationContext = null;
	}

	public virtual void SoftDestroy()
	{
		_initializationContext = null;
	}

	protected virtual void Awake()
	{
		_projectile = GetComponent<Projectile>();
		_projectile.OnTargetReached += OnTargetReached;
	}

	protected virtual void OnDestroy()
	{
		_projectile.OnTargetReached -= OnTargetReached;
	}

	protected virtual void OnTargetReached()
	{
		// Without a DamageContext, for example after SoftDestroy cleared it, nothing spawns.
		if (!(_initializationContext is DamageContext damageContext))
		{
			return;
		}
		if (_isAOE)
		{
			PooledObjects.Instance.AcquireObject(_objectToSpawn, new DamageContext(base.gameObject, base.transform.position, Quaternion.identity, null, damageContext.LinkedStats, damageContext.DynamicStats), OnSpawn);
			return;
		}
		// Falls back to the current heading when there is no target.
		Vector2 direction = _projectile.MoveDirection;
		if (_projectile.Target != null)
		{
			// Points from the target towards this object; at (5,0) with the target at (4,0), the
			// direction is (1,0).
			direction = ((Vector2)base.transform.position - (Vector2)_projectile.Target.position).normalized;
		}
		// The aim point is one unit along the direction from here, and OnSpawnProjectile launches
		// the result.
		PooledObjects.Instance.AcquireObject(_objectToSpawn, new ProjectileContext(base.gameObject, base.transform.position, Quaternion.identity, null, damageContext.LinkedStats, damageContext.DynamicStats, base.transform, (Vector2)base.transform.position + direction), OnSpawnProjectile);
	}

	protected virtual void OnSpawn(ManuallyInitialized initialize)
	{
		if (initialize != null && initialize.TryGetComponent<AOE>(out var component))
		{
			component.Explose();
		}
	}

	protected virtual void OnSpawnProjectile(ManuallyInitialized initialize)
	{
		if (initialize != null && initialize.TryGetComponent<Projectile>(out var component))
		{
			component.Launch();
		}
	}
}
