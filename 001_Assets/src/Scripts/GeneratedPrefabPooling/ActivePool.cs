/*
 * Pools instances of one addressable prefab so they can be reused instead of instantiated on
 * demand. The filling constructor starts coroutines through CoroutinesForNonBehaviours. These
 * instantiate instances, move them into the scene held by PooledObjects.Instance, call
 * PrepareForUsage and queue them as available. AcquireObject takes an instance from that queue,
 * records it as in use and runs EarlyInitialize, Initialize and LateInitialize in that order
 * before invoking the callback; an empty queue makes it instantiate a fresh instance and invoke
 * the callback later. ReleaseObject returns an instance to the queue, RepoolObjects soft-destroys
 * those in use, and CleanUp releases or destroys the tracked instances.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class ActivePool
{
    /// <summary>
    /// Base of the spawn offset; only MakeNewElements uses the resulting offset, while
    /// MakeNewElement and DelayedObjectAcquisition instantiate without a position.
    /// </summary>
    private const int X_POSITION = 10;
    private const int Y_POSITION = 10;
    /// <summary>
    /// Most instances a single MakeNewElements coroutine creates; the non-multiRoutine constructor
    /// splits its count into batches of this size.
    /// </summary>
    private const int MAXIMUM_YIELDS_WITHOUT_GROUPING = 30;

    /// <summary>
    /// Stays 0 when the single-argument constructor is used.
    /// </summary>
    public int InitialEntityCount { get; private set; }
    
    /// <summary>Whether or not any elements are still in the process of asynchronously loading</summary>
    public bool IsCreatingElements { get; private set; } = false;
    /// <summary>
    /// Counts only the available queue, so 10 requested with 4 already queued gives 6; instances
    /// handed out by AcquireObject also leave the queue and so count here too.
    /// </summary>
    public int AmountOfObjectsAwaitingCreation => InitialEntityCount - _availableObjects.Count;

    private Vector2 _offset = Vector2.one;
    
    private AssetReferenceGameObject _linkedAsset;
    /// <summary>
    /// Instances created and prepared but not handed out; every creation coroutine of this pool
    /// fills this same queue.
    /// </summary>
    private Queue<ManuallyInitialized> _availableObjects = new Queue<ManuallyInitialized>();
    /// <summary>
    /// Instances handed out by AcquireObject and not yet released; RepoolObjects and CleanUp walk
    /// this list.
    /// </summary>
    private List<ManuallyInitialized> _currentlyUsedObjects = new List<ManuallyInitialized>();

    public ActivePool(AssetReferenceGameObject objectReference)
    {
        _linkedAsset = objectReference;
    }
    
    public ActivePool(AssetReferenceGameObject objectReference, int initialAmount, bool multiRoutine = true, int offsetMultiplier = 1) : this(objectReference)
    {
        InitialEntityCount = initialAmount;
        // Set before any coroutine starts, so callers polling it see no gap; a creation coroutine
        // clears it once the queue reaches InitialEntityCount.
        IsCreatingElements = true;
        // For example, offsetMultiplier 3 gives an offset of (30, 30); PooledObjects passes its
        // current pool count here.
        _offset = new Vector2(X_POSITION, Y_POSITION) * offsetMultiplier;

        if (multiRoutine)
        {
            for (int i = 0; i < initialAmount; i++)
            {
                // One coroutine per element, all running concurrently.
                CoroutinesForNonBehaviours.StartThisCoroutine(MakeNewElement());
            }

            return;
        }
        
        // For example, 75 elements gives 2 batches of 30 plus a remainder batch of 15, three
        // coroutines in all.
        int iterations = initialAmount / MAXIMUM_YIELDS_WITHOUT_GROUPING;
        int remainder = initialAmount % MAXIMUM_YIELDS_WITHOUT_GROUPING;
            
        for (int i = 0; i < iterations; i++)
        {
            CoroutinesForNonBehaviours.StartThisCoroutine(MakeNewElements(MAXIMUM_YIELDS_WITHOUT_GROUPING));
        }

        // Started even when the remainder is 0; for initialAmount 0 with a linked asset set, this
        // zero-count run is what clears IsCreatingElements.
        CoroutinesForNonBehaviours.StartThisCoroutine(MakeNewElements(remainder));
    }

    /// <summary>
    /// Creates count instances one after another, waiting for each InstantiateAsync to finish
    /// before starting the next.
    /// </summary>
    public IEnumerator MakeNewElements(int count)
    {
        // Ends without clearing IsCreatingElements.
        if (_linkedAsset == null)
        {
            Log.PostError("ActivePool.MakeNewElement :: Could not make a new pool element, the linked asset was null!");
            yield break;
        }
        
        for (int i = 0; i < count; i++)
        {
            AsyncOperationHandle<GameObject> instantiator = _linkedAsset.InstantiateAsync(_offset, Quaternion.identity);
            
            // Suspends this coroutine until the Addressables handle completes; Result is only read
            // afterwards.
            yield return instantiator;
            
            ManuallyInitialized manuallyInitialized = instantiator.Result.GetComponent<ManuallyInitialized>();
            
            // The move happens before the component check, so an instance lacking
            // ManuallyInitialized still ends up in the pool scene.
            if (instantiator.Result.scene != PooledObjects.Instance.SceneToSpawnIn)
            {
                SceneManager.MoveGameObjectToScene(instantiator.Result, PooledObjects.Instance.SceneToSpawnIn);
            }

            if (manuallyInitialized == null)
            {
                Log.PostError("ActivePool.MakeNewElement :: Could not make a new pool element, the linked asset did not have a manual initialization distributor!");
                Log.PostError("Asset name missing manual initialization: " + instantiator.DebugName);
                // Stops the whole batch: later instances of this count are not created, this
                // instance is not queued, and the completion check below is skipped.
                yield break;
            }
            
            // Passes this pool to the instance before it becomes available.
            manuallyInitialized.PrepareForUsage(this);
            _availableObjects.Enqueue(manuallyInitialized);
            
        }
        
        // With several coroutines filling the same queue, only the one that completes the last
        // element sees the difference reach 0.
        if (AmountOfObjectsAwaitingCreation < 1)
        {
            IsCreatingElements = false;
        }
    }
    
    public IEnumerator MakeNewElement()
    {
        if (_linkedAsset == null)
        {
            Log.PostError("ActivePool.MakeNewElement :: Could not make a new pool element, the linked asset was null!");
            yield break;
        }
        
        // Created with no parent at the prefab's own position, not at the offset used by
        // MakeNewElements.
        AsyncOperationHandle<GameObject> instantiator = _linkedAsset.InstantiateAsync((Transform)null, false);
            
        yield return instantiator;
            
        ManuallyInitialized manuallyInitialized = instantiator.Result.GetComponent<ManuallyInitialized>();
            
        if (instantiator.Result.scene != PooledObjects.Instance.SceneToSpawnIn)
        {
            SceneManager.MoveGameObjectToScene(instantiator.Result, PooledObjects.Instance.SceneToSpawnIn);
        }

        if (manuallyInitialized == null)
        {
            Log.PostError("ActivePool.MakeNewElement :: Could not make a new pool element, the linked asset did not have a manual initialization distributor!");
            Log.PostError("Asset name missing manual initialization: " + instantiator.DebugName);
            yield break;
        }
            
        manuallyInitialized.PrepareForUsage(this);
        _availableObjects.Enqueue(manuallyInitialized);

        if (AmountOfObjectsAwaitingCreation < 1)
        {
            IsCreatingElements = false;
        }
    }

    /// <summary>
    /// When an instance is queued, the callback runs before this method returns; otherwise it runs
    /// in a later frame, or never if the delayed creation fails.
    /// </summary>
    public void AcquireObject(InitializationContext context, UnityAction<ManuallyInitialized> callback)
    {
        ManuallyInitialized manuallyInitialized = null;

        if (_availableObjects.Count > 0)
        {
            manuallyInitialized = _availableObjects.Dequeue();
            
            // Registered as in use before initialization, so RepoolObjects and CleanUp can reach
            // it.
            _currentlyUsedObjects.Add(manuallyInitialized);   
            
            manuallyInitialized.EarlyInitialize(context);
            manuallyInitialized.Initialize(context);
            manuallyInitialized.LateInitialize(context);
        }
        else
        {
            // Returns here so the callback is not invoked with null; DelayedObjectAcquisition
            // invokes it instead.
            CoroutinesForNonBehaviours.StartThisCoroutine(DelayedObjectAcquisition(context, callback));
            return;
        }
        
        callback?.Invoke(manuallyInitialized);
    }

    private IEnumerator DelayedObjectAcquisition(InitializationContext context, UnityAction<ManuallyInitialized> callback)
    {
        // Unlike the creation coroutines, this also rejects a reference whose runtime key is
        // invalid; the callback is then never invoked.
        if (_linkedAsset == null || !_linkedAsset.RuntimeKeyIsValid())
        {
            Log.PostError("Attempted to use instantiate null or invalid asset");
            yield break;
        }
        
        AsyncOperationHandle<GameObject> instantiator = _linkedAsset.InstantiateAsync((Transform)null, false);

        yield return instantiator;

        ManuallyInitialized manuallyInitialized = instantiator.Result.GetComponent<ManuallyInitialized>();

        // Goes straight to the in-use list without passing through the queue or being moved to
        // SceneToSpawnIn.
        _currentlyUsedObjects.Add(manuallyInitialized);
        
        // Same order as for pre-created instances: PrepareForUsage, then the three initialization
        // phases.
        manuallyInitialized.PrepareForUsage(this);
        manuallyInitialized.EarlyInitialize(context);
        manuallyInitialized.Initialize(context);
        manuallyInitialized.LateInitialize(context);

        callback?.Invoke(manuallyInitialized);
    }

    /// <summary>
    /// Only moves the instance between the two collections; it does not call SoftDestroy or any
    /// other reset on it.
    /// </summary>
    public void ReleaseObject(ManuallyInitialized initializer)
    {
        _currentlyUsedObjects.Remove(initializer);
        _availableObjects.Enqueue(initializer);
    }

    public void RepoolObjects()
    {
        // Iterates backwards so that, if SoftDestroy leads to an instance being removed from this
        // list, the indices still to visit stay valid.
        for (int i = _currentlyUsedObjects.Count - 1; i >= 0; i--)
        {
            _currentlyUsedObjects[i].SoftDestroy();
        }
    }

    /// <summary>
    /// Addressables.ReleaseInstance returns true for instances it created and releases them; any
    /// other object is destroyed directly. Neither collection is cleared afterwards.
    /// </summary>
    public void CleanUp()
    {
        foreach (ManuallyInitialized manuallyInitialized in _availableObjects)
        {
            // Skips entries whose GameObject is already destroyed, which Unity's null comparison
            // reports as null.
            if (manuallyInitialized == null)
            {
                continue;
            }

            if (Addressables.ReleaseInstance(manuallyInitialized.gameObject))
            {
                continue;
            }

            Log.PostWarning($"Destroying manually since {manuallyInitialized.gameObject} was not created using addressables");
            Object.Destroy(manuallyInitialized.gameObject);
        }
        
        for (int i = _currentlyUsedObjects.Count - 1; i >= 0; i--)
        {
            if (_currentlyUsedObjects[i] == null)
            {
                continue;
            }
            
            if (Addressables.ReleaseInstance(_currentlyUsedObjects[i].gameObject))
            {
                continue;
            }

            Log.PostWarning($"Destroying manually since {_currentlyUsedObjects[i].gameObject} was not created using addressables");
            Object.Destroy(_currentlyUsedObjects[i].gameObject);
        }
    }
}
