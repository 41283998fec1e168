/*
 * Chest pickup plus the ChestData it yields. SelectContents rolls the rarity from luck: first a
 * legendary roll, then an independent epic roll, then a fallback to common, each used only if that
 * rarity has data configured. If even common is missing, it returns Invalid with zeros. Currency
 * is drawn between the rarity's bounds. As with the other drops, TryPickup only plays the sound
 * while enabled, and Cleanup reports the collection and soft-destroys through ManuallyInitialized.
 */
using FMODUnity;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public struct ChestData
{
	public EChestRarity Rarity;
	public int FreeUpgrades;
	public int Currency;

	public ChestData(EChestRarity rarity, int freeUpgrades, int currency)
	{
		Rarity = rarity;
		FreeUpgrades = freeUpgrades;
		Currency = currency;
	}

	public ChestData(ChestRarityData data)
	{
		Rarity = data.Rarity;
		FreeUpgrades = data.FreeUpgrades;
		// The int overload of Random.Range excludes its maximum, so MaxCurrency itself is never
		// drawn unless it equals MinCurrency.
		Currency = Random.Range(data.MinCurrency, data.MaxCurrency);
	}
}

public class TreasureChestDrop : SerializedMonoBehaviour, IUseManualInitialization, IAmPickup
{
	public delegate void OnSoftDestroyEvent();

	[HideInInspector] public OnSoftDestroyEvent OnSoftDestroy;

	[SerializeField] protected EDropType _dropType = EDropType.Treasure;
	[SerializeField] protected EventReference _pickupSound;
	[SerializeField] protected Dictionary<EChestRarity, ChestRarityData> _dropData = new Dictionary<EChestRarity, ChestRarityData>();

	protected ManuallyInitialized _manuallyInitialized;

	private const float LEGENDARY_CHANCE = 0.03f;
	private const float EPIC_CHANCE = 0.1f;
	private const float PERCENT_100 = 100f;
	private const float PERCENT_CONVERSION = 0.01f;
	private const float LUCK_MODIFIER = 0.01f;

	public ChestData SelectContents()
	{
		// Without a hero or its stats, both rarity rolls are skipped and the chest falls through
		// to common.
		if (Hero.Instance != null && Hero.Instance.PlayerStats != null)
		{
			float luck = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount();

			float selectedChance = Random.Range(0f, 1f);
			// Luck 200 gives (200 - 100) * 0.01 * 0.01 = 0.01, which raises legendary to 0.04 and,
			// because epic uses double, epic to 0.12. Luck below 100 lowers both.
			float luckMod = (luck - PERCENT_100) * PERCENT_CONVERSION * LUCK_MODIFIER;
			if (selectedChance <= LEGENDARY_CHANCE + luckMod && _dropData.ContainsKey(EChestRarity.Legendary))
			{
				return new ChestData(_dropData[EChestRarity.Legendary]);
			}

			selectedChance = Random.Range(0f, 1f);
			if (selectedChance <= EPIC_CHANCE + luckMod * 2f && _dropData.ContainsKey(EChestRarity.Epic))
			{
				return new ChestData(_dropData[EChestRarity.Epic]);
			}
		}

		if (_dropData.ContainsKey(EChestRarity.Common))
		{
			return new ChestData(_dropData[EChestRarity.Common]);
		}

		// Returned only when no Common entry exists and no higher rarity was chosen.
		return new ChestData(EChestRarity.Invalid, 0, 0);
	}

	public EDropType GetDropType()
	{
		return _dropType;
	}

	public bool TryPickup()
	{
		if (enabled)
		{
			if (!_pickupSound.IsNull)
			{
				RuntimeManager.PlayOneShot(_pickupSound, transform.position);
			}

			return true;
		}

		return false;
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

	public virtual void EarlyInitialize(InitializationContext context)
	{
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
		enabled = false;
		OnSoftDestroy?.Invoke();
	}
}
