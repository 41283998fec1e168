/*
 * Routes the Health death event to the ManuallyInitialized component's SoftDestroy, and removes
 * that handler when this object is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(Health), typeof(ManuallyInitialized))]
public class SoftDestroyOnDeath : MonoBehaviour
{
    private Health _health;
    private ManuallyInitialized _manuallyInitialized;

    private void Awake()
    {
        _health = GetComponent<Health>();
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
        _health.OnDeath += _manuallyInitialized.SoftDestroy;
    }
    
    private void OnDestroy()
    {
        _health.OnDeath -= _manuallyInitialized.SoftDestroy;
    }
}
