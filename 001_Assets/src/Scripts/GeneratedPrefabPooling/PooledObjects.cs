using System.Collections.Generic;
using System.Linq;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Logger = Peldedex.Logs.Log;

// This class is a fully dynamic prefab pooler based upon the asset references used, 
// if a given asset already has a pool, it simply returns the object that was pooled
// while creating the pool as well, since the pool is dynamic, it won't allocate as
// many objects as it possibly could want to have until it fails, it allocates new
// objects according to what the pool has as available elements in the moment. This
// has a bigger set of calls, yet prevents making unnecessary prefabs 
//
// Due to how Unity Awake and asynchronous loading generally works, it is not safe to use this
// class for returning meaningful data from Awake() events or other prefabs as it is a fully
// asynchronous method call.

public class PooledObjects : MonoBehaviour
{
    /// <summary>
    /// Pools for these entries are built in Awake. AddToStartingPool also appends here.
    /// </summary>
    [SerializeField] private List<PoolableObjectReference> _startingPools = new List<PoolableObjectReference>();
    
    private Scene _sceneToSpawnIn;
    
    /// <summary>
    /// The custom comparer decides key equality, so references it treats as equal share one pool.
    /// </summary>
    private Dictionary<PoolableObjectReference, ActivePool> _activePools =
        new Dictionary<PoolableObjectReference, ActivePool>(new PoolableObjectReference.PoolableReferenceComparer());
    
    public static PooledObjects Instance { get; private set; }
    
    public Scene SceneToSpawnIn
    {
        get => _sceneToSpawnIn;
        set => _sceneToSpawnIn = value;
    }
    
    // This property will block coroutines from starting when this object is loading pools
    // or atleast, it should prevent the potential for a frame where there was no pool,
    // causing a loading lock until the method for acquiring the object successfully returns
    // after splitting on initialization time.
    public bool IsUpdatingPool => _activePools.Values.FirstOrDefault(static pool => pool.IsCreatingElements) != null;
    
    /// <summary>The amount of (all) objects that are still awaiting the asynchronous initialization of the pool.</summary>
    public int AmountOfObjectsAwaitingCreation
    {
        // Sums across pools; for example, pools with 5 and 3 still loading give 8.
        get
        {
            int value = 0;
            
            foreach (ActivePool pool in _activePools.Values)
            {
                value += pool.AmountOfObjectsAwaitingCreation;
            }

            return value;
        }
    }
    
    // Initializes pools, this is possible to be done at any time, but it is as of right now just to
    // prevent any edge cases where the first awake happens in the same frame as a generated object
    // being required.
    private void Awake()
    {
        // Only the first instance becomes the singleton and builds pools. A later one destroys
        // only this component, not its GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
            PregenerateStartingPools();
        }
        else
        {
            this.PostWarning("PooledObjects instance already existed, self destructing this script.");
            Destroy(this);
        }
        
        // Assigned after pregeneration has started. Pools read SceneToSpawnIn only after their
        // async loads finish, so by then it is set.
        _sceneToSpawnIn = gameObject.scene;
    }

    /// <summary>Adds a <see cref="PoolableObjectReference"/> to the list of pools that is generated at game start.</summary>
    /// <param name="objectReference">The <see cref="PoolableObjectReference"/> that is to be pregenerated at game start.</param>
    public void AddToStartingPool(PoolableObjectReference objectReference)
    {
        // A reference that already has a pool is ignored, so its pool is never rebuilt here.
        if(_activePools.ContainsKey(objectReference))
        {
            return;
        }

        _startingPools.Add(objectReference);
        // The pool count before adding is used as the offset multiplier. For example, the first
        // pool spawns at (0, 0) and the fourth at (30, 30).
        _activePools.Add(objectReference, new ActivePool( 
            objectReference.GetAssetReference(), 
            objectReference.GetPoolSize(), 
            false,
            _activePools.Count
        ));
    }
    
    /// <summary>Adds an entire <see cref="MultiPoolableObjectReference"/> to the list of pools that is generated at game start.</summary>
    /// <param name="objectReference">The <see cref="MultiPoolableObjectReference"/> that is to be pregenerated at game start.</param>
    public void AddToStartingPool(MultiPoolableObjectReference objectReference)
    {
        // Nested multi references are flattened by recursing into them.
        foreach (PoolableObjectReference poolReference in objectReference.GetSubPoolableObjectReferences())
        {
            if (poolReference is MultiPoolableObjectReference nestedReference)
            {
                if (poolReference == null)
                {
                    Logger.PostError("Null key found in " + objectReference.name);    
                    continue;
                }
                
                AddToStartingPool(nestedReference);
                continue;
            }

            if (poolReference == null)
            {
                Logger.PostError("Null key found in " + objectReference.name);    
                continue;
            }
            
            AddToStartingPool(poolReference);
        }
    }

    /// <summary>Removes a <see cref="PoolableObjectReference"/> from the list of pools that is generated at game start and destroys its pool on the spot.</summary>
    /// <param name="objectReference">The <see cref="PoolableObjectReference"/> that is to be removed from the pregeneration list.</param>
    public void RemoveFromStartingPool(PoolableObjectReference objectReference)
    {
        if(_activePools.ContainsKey(objectReference))
        {
            // CleanUp releases handed-out instances as well as queued ones, so live objects from
            // this pool vanish too.
            _activePools[objectReference].CleanUp();
            _activePools.Remove(objectReference);
        }
    }
    
    /// <summary>Removes an entire <see cref="MultiPoolableObjectReference"/> from the list of pools that is generated at game start and destroys its pool on the spot.</summary>
    /// <param name="objectReference">The <see cref="MultiPoolableObjectReference"/> that is to be removed from the pregeneratino list.</param>
    public void RemoveFromStartingPool(MultiPoolableObjectReference objectReference)
    {
        foreach (PoolableObjectReference poolReference in objectReference.GetSubPoolableObjectReferences())
        {
            if (poolReference is MultiPoolableObjectReference nestedReference)
            {
                RemoveFromStartingPool(nestedReference);
                continue;
            }
            
            RemoveFromStartingPool(poolReference);
        }
    }

    /// <summary>
    /// Dictionary.Add throws for a key already present, so this must not run again for references
    /// that already have pools.
    /// </summary>
    public void PregenerateStartingPools()
    {
        foreach (var reference in _startingPools)
        {
            // Pregenerated pools load in batches of 30 per coroutine.
            _activePools.Add(reference, new ActivePool( 
                reference.GetAssetReference(), 
                reference.GetPoolSize(), 
                false,
                _activePools.Count
            ));
        }
    }

    public void AcquireObject(PoolableObjectReference poolableReference, InitializationContext context, UnityAction<ManuallyInitialized> callback = null)
    {
        // An unknown reference gets a pool on demand, loaded with one coroutine per element.
        // Because its queue is still empty, this request is served by a separate delayed
        // instantiation.
        if (!_activePools.ContainsKey(poolableReference))
        {
            this.PostWarning($"No pool existed for {poolableReference}, making a new one at runtime. Make sure to pregenerate a pool if you ever acquire it via this system!", poolableReference);
            _activePools.Add(poolableReference, new ActivePool( 
                poolableReference.GetAssetReference(), 
                poolableReference.GetPoolSize(), 
                true,
                _activePools.Count
            ));    
        }

        _activePools[poolableReference].AcquireObject(context, callback);
    }
    
    public void ReleaseObject(PoolableObjectReference poolableReference, ManuallyInitialized initializer)
    {
        // Releasing to an unknown reference only logs; the object is left as it is.
        if (!_activePools.ContainsKey(poolableReference))
        {
            this.PostWarning($"Active Count {_activePools.Keys.FirstOrDefault(t => t != null)}!");    
            this.PostWarning($" Count {poolableReference}!");    
            this.PostWarning($"No pool existed for {poolableReference.name}. Make sure to pregenerate a pool and aquire it if you ever release it via this system!");
            return;
        }

        _activePools[poolableReference].ReleaseObject(initializer);
    }

    /// <summary>This method will disable all currently active instances of objects associated with the pool.</summary>
    /// <param name="poolableReference"> The reference of the pool to clear objects from.</param>
    public void RepoolObjects(PoolableObjectReference poolableReference)
    {
        if (!_activePools.ContainsKey(poolableReference))
        {
            return;
        }

        _activePools[poolableReference].RepoolObjects();
    }

    private void OnDestroy()
    {
        foreach (KeyValuePair<PoolableObjectReference, ActivePool> keyPair in _activePools)
        {
            // Checked for each pool. During shutdown no pool is cleaned up.
            if (GameState.IsInShutdown)
            {
                continue;
            }
            keyPair.Value.CleanUp();
        }
    }
}
