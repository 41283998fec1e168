/*
 * On death, asks DropSpawner to roll this object's configured drop at its position.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class SpawnDropOnDeath : SpawnOnDeath
{
	[SerializeField] private DropData _data;

	public override void SpawnDrop(GameObject lastOrigin)
	{
		DropSpawner.Instance.SpawnDropWithChance(transform.position, _data);
	}
}
