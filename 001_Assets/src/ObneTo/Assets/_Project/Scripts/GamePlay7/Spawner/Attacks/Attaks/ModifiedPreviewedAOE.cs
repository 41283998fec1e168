/*
 * A circular blast whose damage and knockback are scaled for each target by layer-based
 * multipliers. It can also skip the owner that spawned it, or kill that owner outright. Initialize
 * records the context's SourceObject as the owner, and SoftDestroy drops it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModifiedPreviewedAOE : PreviewedAOE
{
	[SerializeField] private List<LayerModifier> _layerModifiers = new List<LayerModifier>();
	/// <summary>
	/// When true, the owner is skipped before the suicide check, so _trySuicide only takes effect
	/// when this is false.
	/// </summary>
	[SerializeField] private bool _tryPreventSelfHarm = true;
	[SerializeField] private bool _trySuicide;

	private GameObject _owner;

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		if (context != null)
		{
			_owner = context.SourceObject;

			DamageContext damageContext = context as DamageContext;
			if (damageContext != null)
			{
				_damageData.KnockbackForce = damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback).GetAmount();
			}
		}
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		_owner = null;
	}

	public override void ExploseGivenRange(float range)
	{
		transform.localScale = new Vector3(range * 2f, range * 2f, 1f);

		_hits.Clear();
		int hitCount = Physics2D.OverlapCircle(transform.position, range, _contactFilter, _hits);
		// Returns early when nothing overlaps, so OnPreHit and OnHit are not raised.
		if (hitCount == 0)
		{
			return;
		}

		foreach (Collider2D hit in _hits)
		{
			if (hit == null)
			{
				continue;
			}

			if (_tryPreventSelfHarm && hit.gameObject == _owner)
			{
				continue;
			}

			IDamageable damageable;
			if (hit.TryGetComponent(out damageable))
			{
				Health health;
				if (_trySuicide && hit.gameObject == _owner && hit.TryGetComponent<Health>(out health))
				{
					health.Kill(gameObject);
				}
				else
				{
					float multiplier = 1f;
					float knockbackMultiplier = 1f;
					// Every modifier whose mask holds the target's layer applies, and their values
					// multiply. Modifiers of 0.5 and 2 on one layer give 1.
					foreach (LayerModifier layerModifier in _layerModifiers)
					{
						if ((layerModifier.Layer.value & (1 << hit.gameObject.layer)) != 0)
						{
							multiplier *= layerModifier.DamageModifier;
							knockbackMultiplier *= layerModifier.KnockbackModifier;
						}
					}

					OnPreHit?.Invoke(hit.ClosestPoint(transform.position));


					if (damageable != null)
					{
						// Works on a copy for each target, so multipliers never build up in
						// _damageData. Example: 10 damage with a multiplier of 1.5 deals 15.
						DamageData modifiedDamage = new DamageData(_damageData);
						if (modifiedDamage.KnockbackForce != 0f)
						{
							modifiedDamage.KnockbackForce *= knockbackMultiplier;
							modifiedDamage.KnockbackDirection = (hit.transform.position - transform.position).normalized;
						}

						modifiedDamage.PhysicalDamage *= multiplier;
						float damageDone = damageable.TakeDamage(modifiedDamage);
						OnHit?.Invoke(damageDone);
					}
				}

			}
		}
	}
}
