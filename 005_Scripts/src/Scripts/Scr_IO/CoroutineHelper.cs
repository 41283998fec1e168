/*
 * Keeps its GameObject alive across scene loads once it awakens.
 */
using UnityEngine;

public class CoroutineHelper : MonoBehaviour
{
  private void Awake()
  {
    DontDestroyOnLoad(this);
  }
}
