/*
 * Pickup with no value of its own. TryPickup only plays the pickup sound and reports success while
 * the component is enabled; it applies no effect itself and does not call Cleanup. Cleanup reports
 * the drop type to DropSpawner and soft-destroys through ManuallyInitialized. PrepareForUsage and
 * SoftDestroy disable the component and Initialize re-enables it, so a reused copy cannot be
 * picked up between uses.
 */
using FMODUnity;
using UnityEngine;

public class MagnetDrop : MonoBehaviour, IUseManualInitialization, IAmPickup
{
	public delegate void OnSoftDestroyEvent();

	public OnSoftDestroyEvent OnSoftDestroy;

	[SerializeField] protected EDropType _dropType;
	[SerializeField] protected EventReference _pickupSound;

	protected ManuallyInitialized _manuallyInitialized;

	public EDropType GetDropType()
	{
		return _dropType;
	}

	public void Cleanup()
	{
		if (DropSpawner.Instance != null)
		{
			DropSpawner.Instance.OnDropCollected?.Invoke(_dropType);
		}

		if (_manuallyInitialized != null)
		{
			_manuallyInitialized.SoftDestroy();
		}
	}

	public bool TryPickup()
	{
		if (enabled)
		{
			if (!_pickupSound.IsNull)
			{
				RuntimeManager.PlayOneShot(_pickupSound, transform.position);
			}

			return true;
		}

		return false;
	}

	public virtual void EarlyInitialize(InitializationContext context)
	{
		if (context is DropContext dropContext)
		{
			transform.SetPositionAndRotation(dropContext.Position, dropContext.Rotation);
			transform.parent = dropContext.Parent;
		}
	}

	public virtual void Initialize(InitializationContext context)
	{
		enabled = true;

		if (_manuallyInitialized == null)
		{
			_manuallyInitialized = GetComponent<ManuallyInitialized>();
		}
	}

	public virtual void LateInitialize(InitializationContext context)
	{
	}

	public virtual void PrepareForUsage()
	{
		enabled = false;
	}

	public virtual void SoftDestroy()
	{
		enabled = false;
		OnSoftDestroy?.Invoke();
	}
}
