/*
 * Pushes enemies away from the centre of a circular blast. The knockback force comes from the
 * linked weapon's buffed Knockback stat, and the damage set up by the AOE base is left unchanged.
 * ExploseGivenRange scales the visual to the blast and deals the damage.
 */
using UnityEngine;

public class KnockBackAOE : AOE
{
	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		DamageContext damageContext = context as DamageContext;
		if (damageContext != null)
		{
			_damageData.KnockbackForce = damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback).GetAmount();
		}

		// Turns the component back on, so a pooled instance runs again after reuse.
		this.enabled = true;
	}

	public override void ExploseGivenRange(float range)
	{
		// Range is a radius, and the visual scale is its diameter. Range 1.5 gives a scale of 3 by
		// 3.
		transform.localScale = new Vector3(range * 2f, range * 2f, 1f);

		_hits.Clear();
		int hitCount = Physics2D.OverlapCircle(transform.position, range, _contactFilter, _hits);
		if (hitCount == 0)
		{
			return;
		}

		foreach (Collider2D hit in _hits)
		{
			IDamageable damageable;

			if (hit.TryGetComponent(out damageable))
			{
				OnPreHit?.Invoke(hit.ClosestPoint(transform.position));
				if (_damageData.KnockbackForce != 0f)
				{
					// Points outward from the blast centre. Skipped when the force is zero, so no
					// direction is set for hits without knockback.
					_damageData.KnockbackDirection = (hit.transform.position - transform.position).normalized;
				}

				DoDamage(damageable);
			}
		}

		if (!string.IsNullOrEmpty(_updateEnemiesHitKey))
		{
			// The hit count may include colliders that have no IDamageable.
			StatisticsHelper.SetMaxInt(_updateEnemiesHitKey, hitCount, true);
		}
	}
}
