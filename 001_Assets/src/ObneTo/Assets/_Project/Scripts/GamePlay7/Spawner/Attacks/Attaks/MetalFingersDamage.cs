/*
 * Shows several preview shapes that grow from _startScale to _goalScale over the lifetime. When
 * the countdown ends, it damages everything overlapping any of its damage colliders.
 * EarlyInitialize shows the previews, Initialize sets damage and builds one scale tween per
 * preview, Update counts down and fires, and SoftDestroy kills the tweens so the next Initialize
 * rebuilds them. PrepareForUsage hides the previews and shrinks them to zero.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MetalFingersDamage : AOE
{
	[SerializeField] protected List<GameObject> _previewAreas = new List<GameObject>();
	[SerializeField] protected List<Collider2D> _damageColliders = new List<Collider2D>();

	[SerializeField] protected Vector3 _startScale = Vector3.zero;
	[SerializeField] protected Vector3 _goalScale = Vector3.one;
	protected List<Sequence> _scaleSequences = new List<Sequence>();

	protected bool _initialized;

	public override void EarlyInitialize(InitializationContext context)
	{
		base.EarlyInitialize(context);
		foreach (GameObject previewArea in _previewAreas)
		{
			previewArea.SetActive(true);
		}
	}

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		DamageContext damageContext = context as DamageContext;
		if (damageContext != null)
		{
			bool hasDynamic = damageContext.DynamicStats != null;
			// DynamicStats may be null here. In that case only the linked buffed Damage counts.
			_damageData.PhysicalDamage = (hasDynamic ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();
		}

		// SoftDestroy clears this list, so tweens are built once per use, and each runs for the
		// lifetime in seconds.
		if (_scaleSequences.Count == 0)
		{
			foreach (GameObject previewArea in _previewAreas)
			{
				previewArea.transform.localScale = _startScale;
				Sequence scaleSequence = DOTween.Sequence();
				scaleSequence.Append(previewArea.transform.DOScale(_goalScale, (float)_lifeTime));

				_scaleSequences.Add(scaleSequence);
			}
		}

		// Until this is set, Update does nothing, so the countdown cannot start before the damage
		// is set.
		_initialized = true;
	}

	protected override void Update()
	{
		if (!_initialized)
		{
			return;
		}

		// The lifetime is counted down in place, so it must be set again on each use.
		_lifeTime -= Time.deltaTime;

		if ((float)_lifeTime <= 0f)
		{
			Explose();
			DestroyDamage();
		}
	}

	public override void Explose()
	{
		// One list is reused for every collider and refilled by each overlap. An enemy touching
		// two colliders is damaged twice.
		List<Collider2D> hits = new List<Collider2D>();
		foreach (Collider2D damageCollider in _damageColliders)
		{
			int hitCount = Physics2D.OverlapCollider(damageCollider, _contactFilter, hits);

			if (hitCount > 0)
			{
				foreach (Collider2D hit in hits)
				{
					IDamageable damageable;

					if (hit.TryGetComponent(out damageable))
					{
						OnPreHit?.Invoke(hit.ClosestPoint(transform.position));
						DoDamage(damageable);
					}
				}
			}
		}
	}

	public override void PrepareForUsage()
	{
		base.PrepareForUsage();

		foreach (GameObject previewArea in _previewAreas)
		{
			previewArea.SetActive(false);
			previewArea.transform.localScale = Vector2.zero;
		}
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		foreach (Sequence sc in _scaleSequences)
		{
			if (sc != null) sc.Kill();
		}

		_scaleSequences.Clear();
		// Stops Update until the next Initialize.
		_initialized = false;

		foreach (GameObject previewArea in _previewAreas)
		{
			previewArea.transform.localScale = Vector2.zero;
		}
	}
}
