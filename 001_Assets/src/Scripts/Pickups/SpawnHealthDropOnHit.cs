/*
 * Spawns a healing drop at the hit point whenever the attached Damage fires OnPreHit, optionally
 * gated by a percentage chance. Initialize reads the healing and activation-chance stats from a
 * DamageContext, and PrepareForUsage and SoftDestroy zero the chance again.
 */
using UnityEngine;

[RequireComponent(typeof(Damage))]
public class SpawnHealthDropOnHit : MonoBehaviour, IUseManualInitialization
{
	private Damage _linkedDamage;

	[SerializeField] private bool _useActivationChance;
	[SerializeField] private DropDataInt _data;

	private float _activationChance;

	private const float PERCENT_100 = 100f;

	private void Awake()
	{
		_linkedDamage = GetComponent<Damage>();
		_linkedDamage.OnPreHit += OnHit;
	}

	private void OnDestroy()
	{
		if (_linkedDamage != null)
		{
			_linkedDamage.OnPreHit -= OnHit;
		}
	}

	public void OnHit(Vector2 position)
	{
		// Random.Range on floats includes both ends, so a chance of 25 passes for rolls from 0 to
		// 25, about 25% of the time.
		if (!_useActivationChance || Random.Range(0f, PERCENT_100) <= _activationChance)
		{
			DropSpawner.Instance.SpawnDropWithChance(position, _data);
			StatisticsHelper.AddInt("SunEaterSpawns", 1);
		}
	}

	public void EarlyInitialize(InitializationContext context)
	{
	}

	public void Initialize(InitializationContext context)
	{
		if (context is DamageContext dmgContext)
		{
			int healing = (int)(dmgContext.LinkedStats.GetBuffedStat(EWeaponStatType.Healing) + dmgContext.DynamicStats.GetStat(EWeaponStatType.Healing)).GetAmount();
			// Min and max are set equal so each drop carries exactly the truncated healing amount.
			// This changes the serialized _data itself.
			_data.SetMinValue(healing);
			_data.SetMaxValue(healing);

			if (_useActivationChance)
			{
				_activationChance = (int)(dmgContext.LinkedStats.GetBuffedStat(EWeaponStatType.ActivationChance) + dmgContext.DynamicStats.GetStat(EWeaponStatType.ActivationChance)).GetAmount();
			}
		}
	}

	public void LateInitialize(InitializationContext context)
	{
	}

	public void PrepareForUsage()
	{
		_activationChance = 0f;
	}

	public void SoftDestroy()
	{
		_activationChance = 0f;
	}
}
