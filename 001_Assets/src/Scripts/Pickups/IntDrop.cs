/*
 * Base pickup carrying an integer value that an IntDropContext sets on spawn. When the drop is
 * enabled and has a rigidbody, TryPickup starts a coroutine that disables physics and pulls the
 * drop to the hero. On arrival it grants the value by drop type: health types heal, currency types
 * add currency, and every other type goes to ChangeMeta. Cleanup then fires OnDropCollected and
 * soft-destroys the object. PrepareForUsage and SoftDestroy zero the amount and disable the
 * component, and SoftDestroy also stops a running pull.
 */
using FMODUnity;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

public class IntDrop : SerializedMonoBehaviour, IUseManualInitialization, IIntPickup
{
	public delegate void OnSoftDestroyEvent();

	[HideInInspector] public OnSoftDestroyEvent OnSoftDestroy;

	[SerializeField] protected EventReference _pickupSound;
	[SerializeField] protected EDropType _dropType;
	[SerializeField] private Rigidbody2D _rigidbody;

	[SerializeField] private float _suctionSpeed = 16;

	protected int _amount;
	protected ManuallyInitialized _manuallyInitialized;
	private Coroutine _moveToPlayerRoutine;

	private const float ACCEPTABLE_SQ_DIST = 0.2f;

	public EDropType GetDropType()
	{
		return _dropType;
	}

	/// <summary>
	/// Returns true whenever the component is enabled, including while a pull is already running.
	/// Without a rigidbody, only the pickup sound plays here; this method grants no value and does
	/// not call Cleanup.
	/// </summary>
	public bool TryPickup()
	{
		if (enabled)
		{
			if (_rigidbody != null)
			{
				if (_moveToPlayerRoutine == null)
				{
					_moveToPlayerRoutine = StartCoroutine(MoveToPlayer());
				}
			}
			else if (!_pickupSound.IsNull)
			{
				RuntimeManager.PlayOneShot(_pickupSound, transform.position);
			}

			return true;
		}

		return false;
	}

	private IEnumerator MoveToPlayer()
	{
		_rigidbody.simulated = false;

		WaitForFixedUpdate fixedUpdateWaiter = new WaitForFixedUpdate();
		Transform target = Hero.Instance.transform;
		// Vector2 multiplication works per component, so the modifier can scale horizontal and
		// vertical speed differently.
		Vector2 perspectiveModifier = MainCamera.Instance.MovementModifier;

		while ((target.position - transform.position).sqrMagnitude > ACCEPTABLE_SQ_DIST)
		{
			yield return fixedUpdateWaiter;

			Vector2 dir = (target.position - transform.position).normalized;
			Vector2 newPos =
					(Vector2)transform.position + (_suctionSpeed * Time.fixedDeltaTime * perspectiveModifier * dir);

			transform.position = newPos;
		}

		if (!_pickupSound.IsNull)
		{
			RuntimeManager.PlayOneShot(_pickupSound, transform.position);
		}

		// Cleared before Cleanup so that a later SoftDestroy does not try to stop this finishing
		// routine.
		_moveToPlayerRoutine = null;

		if (_dropType == EDropType.Health || _dropType == EDropType.HealthLifeTime)
		{
			Hero.Instance.HeroHealth.HealthPickedUp(GetPickupValue());
			StatisticsHelper.AddInt("HealthPacksCollected", 1);

			Cleanup();
		}
		else if (_dropType == EDropType.CurrencySmall || _dropType == EDropType.CurrencyLarge || _dropType == EDropType.CurrencyMedium)
		{
			Hero.Instance.HeroXPController.ChangeCurrency(GetPickupValue());
			StatisticsHelper.AddInt("CurrencyPacksCollected", 1);
			Cleanup();
		}
		else
		{
			Hero.Instance.HeroXPController.ChangeMeta(GetDropType(), GetPickupValue());
			Cleanup();
		}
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

	public virtual int GetPickupValue()
	{
		return _amount;
	}

	public virtual void EarlyInitialize(InitializationContext context)
	{
		if (_rigidbody != null)
		{
			_rigidbody.simulated = true;
		}

		if (context is IntDropContext intContext)
		{
			// Only an IntDropContext supplies a value; any other context leaves _amount as it is.
			_amount = intContext.IntValue;
			transform.SetPositionAndRotation(intContext.Position, intContext.Rotation);
			transform.parent = intContext.Parent;
		}
	}

	public virtual void Initialize(InitializationContext context)
	{
		if (_manuallyInitialized == null)
		{
			_manuallyInitialized = GetComponent<ManuallyInitialized>();
		}

		enabled = true;
	}

	public virtual void LateInitialize(InitializationContext context)
	{
	}

	public virtual void PrepareForUsage()
	{
		if (_manuallyInitialized == null)
		{
			_manuallyInitialized = GetComponent<ManuallyInitialized>();
		}

		// Zeroed so a reused instance never carries the value from a previous spawn.
		_amount = 0;
		enabled = false;
	}

	public virtual void SoftDestroy()
	{
		if (_moveToPlayerRoutine != null)
		{
			StopCoroutine(_moveToPlayerRoutine);
			_moveToPlayerRoutine = null;
		}

		_amount = 0;
		enabled = false;
		OnSoftDestroy?.Invoke();
	}
}
