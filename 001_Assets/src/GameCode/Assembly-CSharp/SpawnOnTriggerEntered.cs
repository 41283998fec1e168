/*
 * Turns this object into a trigger-activated spawner. Any collider entering the trigger, with no
 * layer or component check, spawns a pooled object carrying the stored DamageContext stats. The
 * object then soft-destroys itself. A spawned AOE is exploded immediately.
 */
using UnityEngine;

[RequireComponent(typeof(ManuallyInitialized))]
public class SpawnOnTriggerEntered : MonoBehaviour, IUseManualInitialization
{
	[SerializeField]
	private PoolableObjectReference _objectToSpawn;

	private InitializationContext _initializationContext;

	private ManuallyInitialized _manuallyInitialized;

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
		_manuallyInitialized = GetComponent<ManuallyInitialized>();
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Only fires while a DamageContext is held; the context is cleared on PrepareForUsage and
		// SoftDestroy.
		if (_initializationContext is DamageContext damageContext)
		{
			PooledObjects.Instance.AcquireObject(_objectToSpawn, new DamageContext(base.gameObject, base.transform.position, Quaternion.identity, null, damageContext.LinkedStats, damageContext.DynamicStats), OnSpawn);
			// The spawn is requested first, while this object's position and stored context are
			// still in use.
			_manuallyInitialized.SoftDestroy();
		}
	}

	protected virtual void OnSpawn(ManuallyInitialized initialize)
	{
		if (initialize != null && initialize.TryGetComponent<AOE>(out var component))
		{
			component.Explose();
		}
	}
}
