/*
 * Destroys only its own component in Awake; RequireComponent still guarantees a
 * ManuallyInitialized.
 */
using UnityEngine;

[RequireComponent(typeof(ManuallyInitialized))]
public class ManuallyInitializeOnAwake : MonoBehaviour
{
    private ManuallyInitialized _manuallyInitialized;

    private void Awake()
    {
        Destroy(this);
    }
}
