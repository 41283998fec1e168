/*
 * Projectile whose area, scale and physical damage shrink as its pierces are used up. Initialize
 * records the starting area and damage. Each enemy hit lowers the remaining pierce count and
 * rescales both values by the fraction of pierces left.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ShriningProjectile : Projectile
{
	[Header("Shirinking parameters")]
	[SerializeField]
	[Range(0f, 1f)]
	private float _minAreaPercentage = 1f;

	[SerializeField]
	[Range(0f, 1f)]
	private float _minDamagePercentage = 1f;

	private float _initialDamage;

	private float _initialArea;

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		_initialArea = _area;
		_initialDamage = _damageData.PhysicalDamage;
	}

	protected void DoShrink(float amount)
	{
		// Maps amount 0 to the minimum and amount 1 to the full value; a minimum of 0.4 and amount
		// 0.5 give 0.4 + 0.6 * 0.5 = 0.7.
		float areaPercentage = 1f - _minAreaPercentage;
		areaPercentage *= amount;
		areaPercentage += _minAreaPercentage;
		_area = _initialArea * areaPercentage;
		float damagePercentage = 1f - _minDamagePercentage;
		damagePercentage *= amount;
		damagePercentage += _minDamagePercentage;
		_damageData.PhysicalDamage = _initialDamage * damagePercentage;
		if (!_ignoreArea)
		{
			base.transform.localScale = new Vector3(_area * 2f, _area * 2f, 1f);
		}
	}

	protected override void OnTriggerEnter2D(Collider2D collision)
	{
		// Only colliders whose layer bit is set in _enemyLayer and that carry an IDamageable
		// count.
		if (_totalPierceCount >= 0 && _remainingPierceCount >= 0 && ((int)_enemyLayer & (1 << collision.gameObject.layer)) != 0 && collision.TryGetComponent<IDamageable>(out var component))
		{
			OnPreHit?.Invoke(collision.ClosestPoint(base.transform.position));
			float damageDone = component.TakeDamage(_damageData);
			OnHit?.Invoke(damageDone);
			_remainingPierceCount--;
			if (_totalPierceCount != 0)
			{
				// Guards against dividing by zero; with 3 total pierces, the first hit shrinks to
				// 2/3.
				DoShrink((float)_remainingPierceCount / (float)_totalPierceCount);
			}
			if (_destroyOnMaxPiercePassed && _remainingPierceCount == -1)
			{
				_manuallyInitialized.SoftDestroy();
			}
		}
	}
}
