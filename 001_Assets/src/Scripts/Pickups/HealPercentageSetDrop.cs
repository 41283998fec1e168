/*
 * Health pickup that heals a fixed percentage of the hero's maximum health. A successful TryPickup
 * starts a coroutine that turns off physics simulation and steps the drop toward the hero on each
 * fixed update. On arrival it plays the sound, heals, counts the pack in statistics and calls
 * Cleanup, which reports the collection to DropSpawner and soft-destroys through
 * ManuallyInitialized. Unlike IntDrop, the amount comes from the inspector rather than the spawn
 * context and is never reset between uses.
 */
using FMODUnity;
using System.Collections;
using UnityEngine;

public class HealPercentageSetDrop : MonoBehaviour, IUseManualInitialization, IIntPickup
{
	public delegate void OnSoftDestroyEvent();

	public OnSoftDestroyEvent OnSoftDestroy;

	[SerializeField] protected EDropType _dropType;
	[SerializeField] private EventReference _pickupSound;

	[SerializeField, Range(0, 100)] protected int _amount;
	[SerializeField] private Rigidbody2D _rigidbody;

	[SerializeField] private float _speed = 16;

	protected ManuallyInitialized _manuallyInitialized;
	private Coroutine _moveToPlayerRoutine;

	private const float ACCEPTABLE_SQ_DIST = 0.2f;
	private const float PERCENT_MODIFICATION = 0.01f;

	public EDropType GetDropType()
	{
		return _dropType;
	}

	/// <summary>
	/// Returns false while the pull coroutine is running, so repeated contacts cannot start a
	/// second pull or report a second pickup.
	/// </summary>
	public bool TryPickup()
	{
		if (enabled && _moveToPlayerRoutine == null)
		{
			_moveToPlayerRoutine = StartCoroutine(MoveToPlayer());
			return true;
		}

		return false;
	}

	private IEnumerator MoveToPlayer()
	{
		_rigidbody.simulated = false;

		WaitForFixedUpdate fixedUpdateWaiter = new WaitForFixedUpdate();
		Transform target = Hero.Instance.transform;
		Vector2 perspectiveModifier = MainCamera.Instance.MovementModifier;

		// Squared distance avoids a square root; 0.2 stops the loop within about 0.45 units. The
		// hero transform is read once, when the coroutine starts.
		while ((target.position - transform.position).sqrMagnitude > ACCEPTABLE_SQ_DIST)
		{
			yield return fixedUpdateWaiter;

			Vector2 dir = (target.position - transform.position).normalized;
			Vector2 newPos = (Vector2)transform.position + (_speed * Time.fixedDeltaTime * perspectiveModifier * dir);

			transform.position = newPos;
		}

		if (!_pickupSound.IsNull)
		{
			RuntimeManager.PlayOneShot(_pickupSound, transform.position);
		}

		_moveToPlayerRoutine = null;

		HeroHealth heroHealth = Hero.Instance.HeroHealth;
		// Percent of max health: an amount of 25 with MaxHealth 200 heals 200 * 25 * 0.01 = 50.
		heroHealth.HealthPickedUp(heroHealth.MaxHealth * GetPickupValue() * PERCENT_MODIFICATION);
		StatisticsHelper.AddInt("HealthPacksCollected", 1);

		Cleanup();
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
		_rigidbody.simulated = true;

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
		if (_moveToPlayerRoutine != null)
		{
			StopCoroutine(_moveToPlayerRoutine);
			_moveToPlayerRoutine = null;
		}

		enabled = false;
		OnSoftDestroy?.Invoke();
	}
}
