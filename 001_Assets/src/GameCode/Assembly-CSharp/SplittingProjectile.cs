/*
 * Projectile that splits into a fan of child projectiles when it hits something, then
 * soft-destroys itself. TrySplit runs from OnHit and builds modified damage, speed and pierce
 * stats from the dynamic stats. It spawns _amountToSpawnOnHit children angled around the old
 * heading and launches each one. Trigger entries are ignored for _iFrameDuration seconds after
 * Initialize.
 */
using FMODUnity;
using UnityEngine;

public class SplittingProjectile : Projectile
{
	[Header("Splitting Parameters")]
	[SerializeField]
	protected PoolableObjectReference _projectileToSpawn;

	[SerializeField]
	protected int _amountToSpawnOnHit = 2;

	[SerializeField]
	protected float _spawnOffset = 5f;

	[SerializeField]
	protected float _iFrameDuration = 0.5f;

	[SerializeField]
	protected float _splitHalfAngleBetween = 30f;

	[Header("Stat Modifications")]
	[SerializeField]
	protected BaseStatUpgrade _damageModification = new BaseStatUpgrade();

	[SerializeField]
	protected BaseStatUpgrade _speedModification = new BaseStatUpgrade();

	[SerializeField]
	protected BaseStatUpgrade _pierceModification = new BaseStatUpgrade();

	[Header("SFX")]
	[SerializeField]
	private EventReference _onSplitSFX;

	protected ProjectileContext _projectileContext;

	private float _iFrameTime = 1f;

	private bool _hasIFrames;

	private const float DISTANCE_OFFSET = 5f;

	protected override void Awake()
	{
		base.Awake();
		// The base pierce-limit destroy is turned off, so the soft-destroy in TrySplit ends the
		// projectile's life.
		_destroyOnMaxPiercePassed = false;
		OnHit += TrySplit;
	}

	private void OnDestroy()
	{
		OnHit -= TrySplit;
	}

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		_hasIFrames = true;
		_iFrameTime = _iFrameDuration;
		_projectileContext = context as ProjectileContext;
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		_iFrameTime = 0f;
		_projectileContext = null;
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		if (_hasIFrames)
		{
			// Counts down in physics steps; 0.5 s at 0.02 s per step ends after about 25 steps.
			_iFrameTime -= Time.fixedDeltaTime;
			if (_iFrameTime < 0f)
			{
				_hasIFrames = false;
			}
		}
	}

	private void TrySplit(float damageAmount)
	{
		if (_projectileContext != null)
		{
			// Buffed and dynamic pierce are summed and truncated to an int, so a total of 0.8
			// counts as 0 and the projectile is destroyed without splitting.
			if (false == ((int)(_projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.ProjectilePierce) + _projectileContext.DynamicStats.GetStat(EWeaponStatType.ProjectilePierce)).GetAmount() > 0))
			{
				_manuallyInitialized.SoftDestroy();
				return;
			}
			// Children get these modified stats instead of the parent's dynamic stats, so each
			// split applies the damage, speed and pierce changes again.
			StatModifications<EWeaponStatType> statModifications = new StatModifications<EWeaponStatType>(_projectileContext.DynamicStats);
			if (_damageModification != null)
			{
				statModifications.UpdateStat(EWeaponStatType.Damage, _damageModification);
			}
			if (_speedModification != null)
			{
				statModifications.UpdateStat(EWeaponStatType.ProjectileSpeed, _speedModification);
			}
			if (_pierceModification != null)
			{
				statModifications.UpdateStat(EWeaponStatType.ProjectilePierce, _pierceModification);
			}
			// A split whose resulting damage would be zero or less produces no children.
			if (!((_projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + statModifications.GetStat(EWeaponStatType.Damage)).GetAmount() > 0f))
			{
				_manuallyInitialized.SoftDestroy();
				return;
			}
			// Captured once so every child in the fan shares the same base heading.
			Vector2 moveDirectionOld = _moveDirection;
			for (int i = 0; i < _amountToSpawnOnHit; i++)
			{
				Vector3 targetPosition = GetTargetPosition(i, moveDirectionOld);
				// Each child starts _spawnOffset units from here, towards its own target point,
				// and Fire launches it on arrival.
				PooledObjects.Instance.AcquireObject(_projectileToSpawn, new ProjectileContext(base.gameObject, base.transform.position + _spawnOffset * (targetPosition - base.transform.position).normalized, Quaternion.identity, null, _projectileContext.LinkedStats, statModifications, _target, targetPosition), Fire);
				if (!_onSplitSFX.IsNull)
				{
					// The split sound plays once per child spawned.
					RuntimeManager.PlayOneShot(_onSplitSFX, base.transform.position);
				}
			}
		}
		// Also reached with no projectile context, so the projectile is removed even when it
		// cannot split.
		_manuallyInitialized.SoftDestroy();
	}

	private Vector3 GetTargetPosition(int index, Vector2 moveDirectionOld)
	{
		// With 0 or 1 children, the target point is 5 units straight ahead.
		if (_amountToSpawnOnHit == 0 || _amountToSpawnOnHit == 1)
		{
			return base.transform.position + (Vector3)moveDirectionOld * 5f;
		}
		// Spreads children evenly across twice the half angle. A half angle of 30 with 3 children
		// gives steps of 30 at -30, 0 and 30, and 2 children give -30 and 30.
		float angleBetween = _splitHalfAngleBetween * 2f / (_amountToSpawnOnHit - 1);
		Vector3 direction = Quaternion.Euler(0f, 0f, angleBetween * index - _splitHalfAngleBetween) * moveDirectionOld;
		return base.transform.position + direction.normalized * 5f;
	}

	private void Fire(ManuallyInitialized manuallyInitialized)
	{
		if (manuallyInitialized != null && manuallyInitialized.TryGetComponent<Projectile>(out var component))
		{
			component.Launch();
		}
	}

	protected override void OnTriggerEnter2D(Collider2D collision)
	{
		// Trigger entries do nothing during the invulnerability window.
		if (!_hasIFrames)
		{
			base.OnTriggerEnter2D(collision);
		}
	}
}
