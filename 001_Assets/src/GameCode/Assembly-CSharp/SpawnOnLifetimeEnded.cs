/*
 * Spawns a pooled object at this object's position when its Damage lifetime ends, carrying over
 * the stats of the DamageContext received in EarlyInitialize. If the spawned object has an AOE, it
 * is exploded immediately. The context is cleared on PrepareForUsage and SoftDestroy, so nothing
 * spawns between uses.
 */
using UnityEngine;

[RequireComponent(typeof(Damage))]
public class SpawnOnLifetimeEnded : MonoBehaviour, IUseManualInitialization
{
	[SerializeField]
	private PoolableObjectReference _objectToSpawn;

	private Damage _damage;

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
		_damage = GetComponent<Damage>();
		// Subscribed once for the component's whole life rather than per pooled use.
		_damage.OnLifetimeEnded += OnLifeTimeEnded;
	}

	private void OnDestroy()
	{
		_damage.OnLifetimeEnded -= OnLifeTimeEnded;
	}

	private void OnLifeTimeEnded()
	{
		if (_initializationContext is DamageContext damageContext)
		{
			PooledObjects.Instance.AcquireObject(_objectToSpawn, new DamageContext(base.gameObject, base.transform.position, Quaternion.identity, null, damageContext.LinkedStats, damageContext.DynamicStats), OnSpawn);
		}
	}

	protected virtual void OnSpawn(ManuallyInitialized initialize)
	{
		// The callback may receive null, and objects without an AOE are left as they are.
		if (initialize != null && initialize.TryGetComponent<AOE>(out var component))
		{
			component.Explose();
		}
	}
}
