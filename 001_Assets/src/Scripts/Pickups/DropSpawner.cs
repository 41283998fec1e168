using System.Collections.Generic;
using Peldedex.Logs;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Spawns the pooled pickup linked to each <see cref="EDropType"/> and keeps track of the experience drops that are
/// still lying around, so they can be magnetized or merged once too many of them exist.
/// </summary>
public class DropSpawner : SerializedMonoBehaviour
{
	public delegate void OnDropCollectedEvent(EDropType dropType);
	public delegate void OnDropSpawnChanceFailedEvent(EDropType dropType, Vector2 position);

	/// <summary>Invoked by the drops themselves once they are collected.</summary>
	public OnDropCollectedEvent OnDropCollected;
	public OnDropSpawnChanceFailedEvent OnDropSpawnChanceFailed;

	[SerializeField] private Dictionary<EDropType, PoolableObjectReference> _dropReferences = new Dictionary<EDropType, PoolableObjectReference>();

	[Header("Experience")]
	[SerializeField, Tooltip("Above this amount, new experience is fed to a drop that is off screen instead of spawning a new one")]
	private int _maximumExpDrops = 300;

	private readonly List<ExpDrop> _activeExpDrops = new List<ExpDrop>();

	private const float PERCENT_CONVERSION = 0.01f;

	public static DropSpawner Instance { get; private set; }

	private void Awake()
	{
		if (Instance != null)
		{
			this.PostWarning("DropSpawner instance already existed, self destructing this script.");
			Destroy(this);
			return;
		}

		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>Spawns the drop when its spawn chance (modified by the hero's luck for drops using luck) succeeds.</summary>
	public void SpawnDropWithChance(Vector2 position, DropData data)
	{
		if (!RollSpawnChance(data))
		{
			OnDropSpawnChanceFailed?.Invoke(data.DropType, position);
			return;
		}

		SpawnWithoutChance(position, data);
	}

	public void SpawnWithoutChance(Vector2 position, DropData data)
	{
		// Random drop tables may come up empty
		if (data == null)
		{
			return;
		}

		if (!_dropReferences.TryGetValue(data.DropType, out PoolableObjectReference dropReference) || dropReference == null)
		{
			this.PostWarning($"No drop is linked to the drop type {data.DropType}.");
			return;
		}

		Vector2 spawnPosition = position + (Vector2)data.PositionOffset;
		Quaternion rotation = MainCamera.Instance.CameraRotationQuaternion;

		if (data is DropDataInt intData)
		{
			int amount = intData.AmountValue;

			if (data.DropType == EDropType.EXP && TryFeedExistingExp(amount))
			{
				return;
			}

			PooledObjects.Instance.AcquireObject(dropReference, new IntDropContext(gameObject, spawnPosition, rotation, transform, amount), OnDropSpawned);
			return;
		}

		PooledObjects.Instance.AcquireObject(dropReference, new DropContext(gameObject, spawnPosition, rotation, transform), OnDropSpawned);
	}

	/// <summary>Makes every experience drop currently lying around move towards the given target.</summary>
	public void AbsorbToTarget(Transform target)
	{
		for (int i = _activeExpDrops.Count - 1; i >= 0; i--)
		{
			_activeExpDrops[i].ActivateMove(target);
		}
	}

	private bool RollSpawnChance(DropData data)
	{
		if (data is LuckDropData luckData && luckData.UsesLuck && Hero.Instance != null)
		{
			float luck = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount() * PERCENT_CONVERSION;
			return Random.Range(0f, 1f) < luckData.SpawnChance * luck;
		}

		return data.CheckSpawnChance;
	}

	private bool TryFeedExistingExp(int amount)
	{
		if (_activeExpDrops.Count < _maximumExpDrops)
		{
			return false;
		}

		ExpDrop offScreenDrop = _activeExpDrops.Find(static drop => !drop.IsOnScreen);

		if (offScreenDrop == null)
		{
			return false;
		}

		offScreenDrop.FeedOtherEXP(amount);
		return true;
	}

	private void OnDropSpawned(ManuallyInitialized spawnedDrop)
	{
		if (!spawnedDrop.TryGetComponent(out ExpDrop expDrop))
		{
			return;
		}

		_activeExpDrops.Add(expDrop);
		expDrop.OnSoftDestroy += OnSoftDestroyed;

		void OnSoftDestroyed()
		{
			_activeExpDrops.Remove(expDrop);
			expDrop.OnSoftDestroy -= OnSoftDestroyed;
		}
	}
}
