/*
 * Base for death-drop components: caches the required Health in Awake and subscribes SpawnDrop to
 * its OnDeath event, then unsubscribes in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public abstract class SpawnOnDeath : MonoBehaviour
{
	protected Health _linkedHealth;

	public abstract void SpawnDrop(GameObject lastOrigin);

	protected virtual void Awake()
	{
		_linkedHealth = GetComponent<Health>();
		_linkedHealth.OnDeath += SpawnDrop;
	}

	protected virtual void OnDestroy()
	{
		_linkedHealth.OnDeath -= SpawnDrop;
	}
}
