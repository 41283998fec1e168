using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Recebe referencias de pool objects que devem estar rodando na level atual e as inicializa com o pooling, de modo a
/// inicializa-las ao começar a level e as remove ao dar unload na level. 
/// </summary>
public class LevelPoolUpdater : MonoBehaviour
{
    [SerializeField]
    private List<PoolableObjectReference> _poolObjectReferences = new();
    
    /// <summary>
    /// Registers the references for this level. OnDestroy walks the same list, so every addition
    /// has a matching removal.
    /// </summary>
    private void Start()
    {
        foreach (var poolObjectReference in _poolObjectReferences)
        {
            // Overloads are chosen at compile time, so without this cast a multi reference would
            // reach the base overload.
            if (poolObjectReference is MultiPoolableObjectReference multiPoolableObjectReference)
            {
                PooledObjects.Instance.AddToStartingPool(multiPoolableObjectReference);
                continue;
            }
            
            PooledObjects.Instance.AddToStartingPool(poolObjectReference);
        }
    }

    private void OnDestroy()
    {
        foreach (var poolObjectReference in _poolObjectReferences)
        {
            if (poolObjectReference is MultiPoolableObjectReference multiPoolableObjectReference)
            {
                PooledObjects.Instance.RemoveFromStartingPool(multiPoolableObjectReference);
                continue;
            }
            
            PooledObjects.Instance.RemoveFromStartingPool(poolObjectReference);
        }
    }
}
