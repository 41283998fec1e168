/*
 * Runs coroutines for code that is not a MonoBehaviour by passing them to one shared component,
 * created on first start if needed and kept alive across scene loads.
 */
using System.Collections;
using UnityEngine;
using Peldedex.Logs;

public class CoroutinesForNonBehaviours : MonoBehaviour
{
   public static CoroutinesForNonBehaviours Instance  {get; private set;}

  void Awake()
  {
     DontDestroyOnLoad(gameObject);
     // A later Awake replaces the shared instance.
     Instance = this;
  }

    public static Coroutine StartThisCoroutine(IEnumerator routine)
    {
        if(Instance == null)
        {
            // AddComponent runs Awake at once, which keeps this object across scene loads.
            Instance = new GameObject("CoroutinesForNonBehaviours").AddComponent<CoroutinesForNonBehaviours>();
        }
        return Instance.StartCoroutine(routine);
    }

    public static void StopThisCoroutine(Coroutine routine)
    {
        if(Instance == null)
        {
            // No host is created here, since a missing instance means there is nothing to stop.
            Log.PostError("CoroutinesForNonBehaviours.StopThisCoroutine :: Tried to stop a coroutine, but there was no instance!");
            return;
        }
        Instance.StopCoroutine(routine);
    }    
}
