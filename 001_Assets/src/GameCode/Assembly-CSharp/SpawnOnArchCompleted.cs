/*
 * Spawns a pooled object at this projectile's position when its arc completes, passing on the
 * stats from the context received in EarlyInitialize. PrepareForUsage and SoftDestroy drop that
 * context, and only a DamageContext triggers a spawn.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class SpawnOnArchCompleted : MonoBehaviour, IUseManualInitialization
{
	[SerializeField]
	private PoolableObjectReference _objectToSpawn;

	private ArchingProjectile _archingProjectile;

	private InitializationContext _initializationContext;

	public void EarlyInitialize(InitializationContext context)
	{
		_initializationContext = context;
	}

	public void Initialize(InitializationContext context)
	{
	}

	public void LateInitialize(InitializationContext context)
	{
	}

	public void PrepareForUsage()
	{
		_initializationContext = null;
	}

	public void SoftDestroy()
	{
		_initializationContext = null;
	}

	private void Awake()
	{
		_archingProjectile = GetComponent<ArchingProjectile>();
		// Subscribed once in Awake and removed only in OnDestroy, so the handler survives pooled
		// reuse.
		_archingProjectile.OnArchCompleted += OnArchComplete;
	}

	private void OnDestroy()
	{
		_archingProjectile.OnArchCompleted -= OnArchComplete;
	}

	private void OnArchComplete()
	{
		if (_initializationContext is DamageContext damageContext)
		{
			PooledObjects.Instance.AcquireObject(_objectToSpawn, new DamageContext(base.gameObject, base.transform.position, Quaternion.identity, null, damageContext.LinkedStats, damageContext.DynamicStats));
		}
	}
}
