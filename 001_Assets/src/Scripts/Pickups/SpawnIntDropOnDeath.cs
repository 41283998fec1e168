/*
 * Spawns an integer drop on death, scaling experience values by the Devilrus status modifier when
 * that status is active.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class SpawnIntDropOnDeath : SpawnOnDeath
{
	[SerializeField] private DropDataInt _data;

	public override void SpawnDrop(GameObject lastOrigin)
	{
		// Copied so the scaling never changes the serialized _data used on later deaths.
		DropDataInt dropData = _data != null ? new DropDataInt(_data) : null;

		if (_data != null && _data.DropType == EDropType.EXP && _linkedHealth.AffectedByStatus(EStatusType.Devilrus))
		{
			float devilrusMod = (_linkedHealth.GetStatus(EStatusType.Devilrus) as DevilrusStatus).GetModifier();
			// Each bound is floored: a range of 3 to 5 with modifier 1.5 becomes 4 to 7.
			dropData.SetMinValue(Mathf.FloorToInt(dropData.MinimumValue * devilrusMod));
			dropData.SetMaxValue(Mathf.FloorToInt(dropData.MaximumValue * devilrusMod));
		}

		DropSpawner.Instance.SpawnDropWithChance(transform.position, dropData);
	}
}
