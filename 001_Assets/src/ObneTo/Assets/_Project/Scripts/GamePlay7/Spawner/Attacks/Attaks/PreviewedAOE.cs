/*
 * A circular blast with a preview shape that grows over the lifetime and fires when the countdown
 * ends. EarlyInitialize shows the preview, and Initialize sets damage and builds the grow tween.
 * Update counts _lifeTime down and then explodes, raises OnLifetimeEnded and destroys the damage,
 * in that order. SoftDestroy kills the tween and hides the shape, so a pooled instance rebuilds it
 * on the next Initialize.
 */
using DG.Tweening;
using UnityEngine;


public class PreviewedAOE : AOE
{
	[SerializeField] protected GameObject _previewArea;
	[SerializeField] protected Vector3 _startScale = Vector3.zero;
	protected Vector3 _goalScale = Vector3.one;
	protected bool _initialized;
	protected Sequence _scaleSequence;

	public override void EarlyInitialize(InitializationContext context)
	{
		base.EarlyInitialize(context);
		_previewArea.SetActive(true);
	}

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);

		// Reset before the tween is built, so each use grows toward full scale.
		_goalScale = Vector3.one;

		DamageContext damageContext = context as DamageContext;
		if (damageContext != null)
		{

			bool hasDynamic = damageContext.DynamicStats != null;
			_damageData.PhysicalDamage = (hasDynamic ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();
		}

		if (_scaleSequence == null)
		{
			_scaleSequence = DOTween.Sequence();
			// The tween lasts the lifetime in seconds, so the preview reaches full size as the
			// blast fires.
			_scaleSequence.Append(_previewArea.transform.DOScale(_goalScale, (float)_lifeTime));
		}

		_initialized = true;
	}

	protected override void Update()
	{
		if (!_initialized)
		{
			return;
		}

		_lifeTime -= Time.deltaTime;

		if ((float)_lifeTime <= 0f)
		{
			Explose();
			OnLifetimeEnded?.Invoke();
			DestroyDamage();
		}
	}

	public override void PrepareForUsage()
	{
		base.PrepareForUsage();
		_previewArea.SetActive(false);
		// Shrinks the preview to zero, so the grow tween starts from nothing.
		_previewArea.transform.localScale = Vector2.zero;
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();

		if (_scaleSequence != null)
		{
			_scaleSequence.Kill();
			_scaleSequence = null;
		}

		_initialized = false;
		_previewArea.transform.localScale = Vector2.zero;
	}
}
