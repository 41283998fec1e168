/*
 * Runs a timed three-phase attack: after a delay it aims a cone sub-attack at the nearest enemy,
 * then spawns a pre-explosion effect, then explodes and tears itself down. Update drives the
 * phases from the _remainingTime countdown, and the _attacking and _preparing flags select which
 * phase runs when the countdown reaches zero. Initialize must run first, because it sets the
 * damage figures, the first delay and the _damageContext that the cone attack reads. A static
 * counter tracks how many instances are live between Initialize and SoftDestroy, and the count is
 * reported to StatisticsHelper. SoftDestroy releases the cone attack, the effect and the sound,
 * then resets every phase field so a pooled instance starts clean.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class IceQueenAttack : AOE 
{
	[SerializeField] private PoolableObjectReference _coneAttack;
	[SerializeField] private EventReference _onConeAttackSFX;

	[Header("Sub-attacks")]
	[SerializeField] private BeatSecondVariable _timeBeforeFirstAttack = new BeatSecondVariable(1f, true);
	[SerializeField] private float _targetingAreaModifier = 5f;
	[SerializeField] private float _subAttackAreaMultiplier = 2f;
	[SerializeField] protected Vector2 _spawnOffset = Vector2.zero;
	[SerializeField] protected Vector3 _spawnScale = Vector3.one;
	[SerializeField] private BeatSecondVariable _offsetPreExplosionVFX = new BeatSecondVariable(1f, true);

	[Header("VFX")]
	[SerializeField] protected PoolableObjectReference _preExplosionVFX;
	[SerializeField] protected Transform _vfxParent;
	[SerializeField] protected bool _multiplyZScaleByParent;

	// Local stuff that we need but other objects do not
	protected float _remainingTime;
	protected bool _attacking;
	protected bool _preparing;
	protected ManuallyInitialized _spawnedAttack;
	protected DamageContext _damageContext;
	protected VFXObject _preExplosionVFXObject;
	/// <summary>
	/// Holds the cone attack sound. StopSFXEvent clears the handle, so isValid is false until a new
	/// sound starts.
	/// </summary>
	EventInstance _coneAttackInstance;

	/// <summary>
	/// Lower bound for every rescheduled countdown, so each phase waits at least one frame and
	/// never starts with zero or negative time.
	/// </summary>
	const float MIN_TIME = 0.01f;

	/// <summary>
	/// Shared by all instances: raised in Initialize and lowered in SoftDestroy, so it counts the
	/// instances currently in use.
	/// </summary>
	static int _amountOfIceQueens;
	
	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);

		DamageContext damageContext = context as DamageContext;
		if (damageContext != null)
		{
			_damageContext = damageContext;
			// Damage is the linked weapon's buffed stat plus the per-spawn dynamic stat, so
			// DynamicStats must be non-null here.
			_damageData.PhysicalDamage = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
			_damageData.KnockbackForce = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) + damageContext.DynamicStats.GetStat(EWeaponStatType.Knockback)).GetAmount();
		}

		_amountOfIceQueens++;
		StatisticsHelper.SetMaxInt("IceQueenAttacks", _amountOfIceQueens, true);

		// Starts the first phase. A 0.005 s delay is raised to MIN_TIME, 0.01 s.
		_remainingTime = Mathf.Max((float)_timeBeforeFirstAttack.GetSeconds(), MIN_TIME);
	}

	public override void SoftDestroy()
	{
		if (_spawnedAttack != null)
		{
			_spawnedAttack.SoftDestroy();
			_spawnedAttack = null;
		}

		if (_preExplosionVFXObject != null)
		{
			_preExplosionVFXObject.Stop();
			_preExplosionVFXObject = null;
		}

		StopSFXEvent();
		base.SoftDestroy();

		_amountOfIceQueens--;
		_damageContext = null;
		_remainingTime = 0f;
		// Puts the area back to 1, so targeting on the next use starts from the base radius.
		_area = 1f;
		_attacking = false;
		_preparing = false;
	}

	protected override void Update()
	{
		// Only go when remaining time!
		if (_remainingTime > 0f)
		{
			_remainingTime -= Time.deltaTime;

			if (_remainingTime <= 0f)
			{
				// The phases run in the order breath (neither flag set), prepare (_attacking set)
				// and explode (_preparing set).
				if (_preparing)
				{
					OnLifetimeEnded?.Invoke();
					Explose();
					DestroyDamage();
					StopSFXEvent();
				}
				else if (_attacking)
				{
					OnPrepareExplosion();
				}
				else
				{
					IcyBreathAttack();
				}
			}
		}
	}

	void OnPrepareExplosion()
	{
		// Spawn VFX
		if (_preExplosionVFX != null)
		{
			// Example: with _spawnScale (1,1,1) and a parent whose local x scale is 3, the
			// effect's z scale becomes 3.
			Vector3 vfxScale = _spawnScale;
			if (_multiplyZScaleByParent && _vfxParent != null)
			{
				vfxScale.z *= _vfxParent.localScale.x;
			}

			// With a parent, only the offset is passed as the position. Without one, the offset is
			// added to this object's world position.
			PooledObjects.Instance.AcquireObject(_preExplosionVFX, new VFXContext(gameObject, _vfxParent ? (Vector3)_spawnOffset : transform.position + (Vector3)_spawnOffset, Quaternion.identity, vfxScale, _vfxParent));
		}

		// Adds the pre-explosion offset back to the leftover countdown, so the explosion falls at
		// the end of the full lifetime.
		_remainingTime = Mathf.Max(_remainingTime + (float)_offsetPreExplosionVFX.GetSeconds(), MIN_TIME);
		_attacking = false;
		_preparing = true;
	}

	void IcyBreathAttack()
	{
		// Spawn attack
		_attacking = true;

		// Keeps at most one cone attack per instance; a second call spawns nothing and leaves the
		// countdown unchanged.
		if (_spawnedAttack != null)
		{
			return;
		}

		Transform closestEnemy = GetClosestTarget();
		if (closestEnemy != null)
		{
			// Turns the attack so its up axis points from this object toward the enemy, on the 2D
			// plane.
			Quaternion attackRotation = Quaternion.LookRotation(Vector3.forward, closestEnemy.position - transform.position);
			// Needs _damageContext from Initialize. The Area stat is multiplied by
			// _subAttackAreaMultiplier, so the default of 2 doubles the cone's area.
			StatModifications<EWeaponStatType> statModifications = new StatModifications<EWeaponStatType>(_damageContext.DynamicStats);
			statModifications.UpdateStat(EWeaponStatType.Area, new BaseStatUpgrade(EValueScalingMethod.Multiplicative, _subAttackAreaMultiplier));

			// OnDamageSpawned stores the pooled result, so SoftDestroy can release it later.
			PooledObjects.Instance.AcquireObject(_coneAttack, new DamageContext(_damageContext.SourceObject, _damageContext.Position, attackRotation, null, _damageContext.LinkedStats, statModifications), OnDamageSpawned);

			if (!_onConeAttackSFX.IsNull)
			{
				_coneAttackInstance = RuntimeManager.CreateInstance(_onConeAttackSFX);
				_coneAttackInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
				_coneAttackInstance.start();
			}
		}

		// The overshoot left in _remainingTime is kept. Example: lifetime 4 s, first delay 1 s,
		// pre-explosion offset 1 s. The breath comes at 1 s, preparation at 1 + 2 = 3 s, and the
		// explosion at 3 + 1 = 4 s.
		_remainingTime = Mathf.Max(_remainingTime + (float)_lifeTime.GetSeconds() - (float)_timeBeforeFirstAttack.GetSeconds() - (float)_offsetPreExplosionVFX.GetSeconds(), MIN_TIME);
	}

	protected Transform GetClosestTarget()
	{
		// The search radius is area times modifier, so area 1 and the default 5 give radius 5.
		// With no hits the method returns null.
		Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, _area * _targetingAreaModifier, _enemyLayer);

		GameObject closest = null;
		float closestDistance = float.MaxValue;
		foreach (Collider2D hit in hits)
		{
			GameObject enemy = hit.gameObject;
			// Squared distances are enough to compare, so no square root is taken.
			float distance = (hit.transform.position - transform.position).sqrMagnitude;

			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = enemy;
			}
		}

		return closest != null ? closest.transform : null;
	}

	void OnDamageSpawned(ManuallyInitialized spawnedDamage)
	{
		_spawnedAttack = spawnedDamage;
	}

	private void OnDestroy()
	{
		StopSFXEvent();
	}

	private void StopSFXEvent()
	{
		if (_coneAttackInstance.isValid())
		{
			// Lets the sound fade out, then frees the instance and clears the handle, so repeated
			// calls do nothing.
			_coneAttackInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			_coneAttackInstance.release();
			_coneAttackInstance.clearHandle();
		}
	}
}
