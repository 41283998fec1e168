/*
 * Damages each enemy whose collider enters this trigger, once for each entry. Damage is the linked
 * buffed Damage stat plus the dynamic one, and it is set before base.Initialize runs.
 */
using UnityEngine;

public class Laser : Damage
{
	public override void Initialize(InitializationContext context)
	{
		DamageContext damageContext = context as DamageContext;
		if (damageContext != null)
		{
			_damageData.PhysicalDamage = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
		}

		base.Initialize(context);
		enabled = true;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Tests the bit for the object's layer in the mask. Layer 8 is checked against bit 256.
		if ((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && collision.TryGetComponent(out IDamageable damageable))
		{
			OnPreHit?.Invoke(collision.ClosestPoint(transform.position));
			float damageDone = damageable.TakeDamage(_damageData);
			// Passes on the amount TakeDamage reports as dealt.
			OnHit?.Invoke(damageDone);
		}
	}
}
