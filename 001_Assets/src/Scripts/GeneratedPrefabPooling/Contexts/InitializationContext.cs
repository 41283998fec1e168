/*
 * Base context holding the source GameObject; every other context here derives from it.
 */
using UnityEngine;

public class InitializationContext
{
	public GameObject SourceObject;

	public InitializationContext(GameObject sourceObject)
	{
		SourceObject = sourceObject;
	}
}
