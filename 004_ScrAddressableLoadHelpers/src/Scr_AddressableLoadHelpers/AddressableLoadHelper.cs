using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Events;

namespace Peldedex.Addressables
{
    /// <summary>
    /// Holds a reference list and the results that the list-loading coroutines add to it.
    /// ResultList has to start empty, because the loaders append to it or compare its count with
    /// WrappedReferences.Count.
    /// </summary>
    public class AddressableListWrapper<T> where T : Object
    {
        public List<AssetReferenceT<T>> WrappedReferences;
        public List<T> ResultList;

        public AddressableListWrapper(List<AssetReferenceT<T>> wrappedReferences)
        {
            WrappedReferences = wrappedReferences;
            ResultList = new List<T>();
        }
    }
    /// <summary>
    /// Result stays null until the coroutine it was passed to has finished, so read it only after
    /// that coroutine has been waited on.
    /// </summary>
    public class AddressableWrapper<T> where T : Object
    {
        public AssetReferenceT<T> WrappedReference;
        public T Result;

        public AddressableWrapper(AssetReferenceT<T> wrappedReference)
        {
            WrappedReference = wrappedReference;
            Result = null;
        }
    }
    //Primary code that runs some coroutines and whatnot
    public class AddressableLoadHelper : MonoBehaviour
    {
        private static AddressableLoadHelper _instance;

        /// <summary>
        /// The first helper to wake becomes the shared instance that runs every coroutine started
        /// through the static methods.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                // Only this duplicate component is removed. Its GameObject stays in place.
                Destroy(this);
            }
        }

        private static void VerifyInstance()
        {
            if (_instance == null)
            {
                // Unity runs Awake while this constructor adds the component, so _instance is set
                // before the caller's StartCoroutine on the next line. DontDestroyOnLoad lets
                // coroutines that are still running survive scene loads.
                DontDestroyOnLoad(new GameObject("AddressableLoadHelper", typeof(AddressableLoadHelper)));
            }
        }

        //Request load operation, or reuse the one the reference already holds
        private static AsyncOperationHandle<T> LoadAssetAsync<T>(AssetReferenceT<T> assetReference) where T : Object
        {
            // A reference keeps one load handle, so a second request reuses it instead of starting
            // another load. Convert<T> is needed because the stored handle is untyped.
            return assetReference.OperationHandle.IsValid() ? assetReference.OperationHandle.Convert<T>() : assetReference.LoadAssetAsync();
        }

        /// <summary>
        /// Callback style loading method for loading addressables with callbacks. Returns a wrapper for coroutines the user can manage on their own.
        /// </summary>
        /// <param name="wrapper">Wrapper containing the reference and the loaded result</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static IEnumerator LoadAddressable<T>(AddressableWrapper<T> wrapper) where T : UnityEngine.Object
        {
            //Request load operation
            var addressableLoadOperationHandle = LoadAssetAsync(wrapper.WrappedReference);
            // Yielding the handle suspends this coroutine until the load completes. This overload
            // never calls VerifyInstance, so the caller runs it on its own MonoBehaviour.
            yield return addressableLoadOperationHandle;
            //Result is wrapped into the addressable wrapper, so the user can grab that after
            wrapper.Result = addressableLoadOperationHandle.Result;
        }

        //Assistance function for creating a wrapper and native method callbacks
        //This is more in line with UnityPackages and their style for this such as UnityMainThreadDispatcher
        //Probably the better way to do this as the asset loading needs indexes to work

        /// <summary>
        /// Callback style loading method for loading addressables with callbacks.
        /// </summary>
        /// <param name="assetReference">Addressable reference for loading purposes</param>
        /// <param name="callback">Callback function called after addressable has been loaded</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static void LoadAddressable<T>(AssetReferenceT<T> assetReference, UnityAction<T> callback) where T : Object
        {
            VerifyInstance();
            // StartCoroutine runs the coroutine up to its first yield at once, so the load request
            // is issued before this method returns.
            _instance.StartCoroutine(LoadAddressable_Internal(assetReference, callback));
        }

        private static IEnumerator LoadAddressable_Internal<T>(AssetReferenceT<T> assetReference, UnityAction<T> callback) where T : Object
        {
            //Request load operation
            var addressableLoadOperationHandle = LoadAssetAsync(assetReference);
            yield return addressableLoadOperationHandle;
            callback?.Invoke(addressableLoadOperationHandle.Result);
        }

        /// <summary>
        /// The index is passed through to the callback so that loads finishing out of order can
        /// still be written to their original slot.
        /// </summary>
        private static IEnumerator LoadAddressableIndexedCallback<T>(AssetReferenceT<T> assetReference, UnityAction<T, int> callback, int index) where T : Object
        {
            //Request load operation
            var addressableLoadOperationHandle = LoadAssetAsync(assetReference);
            yield return addressableLoadOperationHandle;
            callback?.Invoke(addressableLoadOperationHandle.Result, index);
        }

        /// <summary>
        /// Callback style loading method for loading addressable list with callbacks. Returns a list wrapper for coroutines the user can manage on their own.
        /// </summary>
        /// <param name="listWrapper">List wrapper containing the references and the loaded result</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static IEnumerator LoadAddressableList<T>(AddressableListWrapper<T> listWrapper) where T : Object
        {
            //Return new entries in order by awaiting the ordered result
            foreach (AssetReferenceT<T> wrappedReference in listWrapper.WrappedReferences)
            {
                // Each load is awaited before the next one starts, so the loads run one after
                // another. Results keep the order of the references, and the total time is the sum
                // of all the loads.
                var awaitedOperationHandle = LoadAssetAsync(wrappedReference);
                yield return awaitedOperationHandle;
                listWrapper.ResultList.Add(awaitedOperationHandle.Result);
            }
        }
        /// <summary>
        /// Callback style loading method for loading addressable list with ordered result callbacks.
        /// </summary>
        /// <param name="assetReferences">Addressable references for loading purposes</param>
        /// <param name="callback">Callback function called after addressable list has been loaded</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static void LoadAddressableList<T>(List<AssetReferenceT<T>> assetReferences, UnityAction<List<T>> callback) where T : Object
        {
            VerifyInstance();
            _instance.StartCoroutine(LoadAddressableList_Internal(assetReferences, callback));
        }

        private static IEnumerator LoadAddressableList_Internal<T>(List<AssetReferenceT<T>> assetReferences, UnityAction<List<T>> callback) where T : Object
        {
            var resultList = new List<T>();
            // Same serial pattern as the wrapper overload. The callback gets the list only after
            // the last reference has loaded.
            foreach (AssetReferenceT<T> wrappedReference in assetReferences)
            {
                var awaitedOperationHandle = LoadAssetAsync(wrappedReference);
                yield return awaitedOperationHandle;
                resultList.Add(awaitedOperationHandle.Result);
            }
            callback?.Invoke(resultList);
        }

        /// <summary>
        /// Callback style loading method for loading addressable list with callbacks for each result
        /// </summary>
        /// <param name="assetReferences">Addressable references for loading purposes</param>
        /// <param name="callback">Callback function called after every addressable has been loaded</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static void LoadAddressableList<T>(List<AssetReferenceT<T>> assetReferences, UnityAction<T> callback) where T : Object
        {
            // Each reference gets its own coroutine, so the callback fires once per asset in
            // completion order, with no index to tell them apart.
            foreach (AssetReferenceT<T> wrappedReference in assetReferences)
            {
                LoadAddressable(wrappedReference, callback);
            }
        }

        /// <summary>
        /// Callback style loading method for loading addressable list with callbacks. Returns a list wrapper for coroutines the user can manage on their own.
        /// This loader does not return results in order
        /// </summary>
        /// <param name="listWrapper">List wrapper containing the references and the loaded result</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static IEnumerator LoadAddressableListUnordered<T>(AddressableListWrapper<T> listWrapper) where T : Object
        {
            //Return order of parts could potentially break if an addressable in the middle takes too long
            //Which means end method call without all listObjects being in place
            VerifyInstance();
            // All loads start at once and append on completion, so ResultList follows finishing
            // order, not reference order.
            foreach (AssetReferenceT<T> wrappedReference in listWrapper.WrappedReferences)
            {
                _instance.StartCoroutine(LoadAddressable_Internal(wrappedReference,
                    (loadedObject) => { listWrapper.ResultList.Add(loadedObject); }));
            }

            // This condition is rechecked every frame against the current counts. With an empty
            // reference list it is already true, and the coroutine ends at once.
            yield return new WaitUntil(() =>
            {
                return listWrapper.WrappedReferences.Count == listWrapper.ResultList.Count;
            });
        }
        /// <summary>
        /// Callback style loading method for loading addressable list with non-ordered result callbacks.
        /// This method does not support results in order, as in, results may not be the same order as in the passed references list.
        /// </summary>
        /// <param name="assetReferences">Addressable references for loading purposes</param>
        /// <param name="callback">Callback function called after addressable list has been loaded</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static void LoadAddressableListUnordered<T>(List<AssetReferenceT<T>> assetReferences, UnityAction<List<T>> callback) where T : Object
        {
            // This list is shared by all the per-reference callbacks and is handed out whole when
            // it is full.
            List<T> resultingList = new List<T>();
            VerifyInstance();
            foreach (AssetReferenceT<T> wrappedReference in assetReferences)
            {
                _instance.StartCoroutine(LoadAddressable_Internal(wrappedReference, (loadedObject) =>
                {
                    resultingList.Add(loadedObject);
                    // The count is compared inside each completion only. With an empty reference
                    // list the callback is therefore never invoked, and the references list should
                    // not change size while loads are pending.
                    if (resultingList.Count == assetReferences.Count)
                    {
                        callback?.Invoke(resultingList);
                    }
                }));
            }
        }

        /// <summary>
        /// Callback style loading method for loading addressable list with callbacks. Returns a list wrapper for coroutines the user can manage on their own.
        /// This loader has centralized ordering, so this method waits until all addressables are done loading before passing the result upwards
        /// </summary>
        /// <param name="listWrapper">List wrapper containing the references and the loaded result</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static IEnumerator LoadAddressableListOrdered<T>(AddressableListWrapper<T> listWrapper) where T : Object
        {
            int loadedResults = 0;
            VerifyInstance();
            for (int i = 0, l = listWrapper.WrappedReferences.Count; i < l; i++)
            {
                // A default placeholder is added for each slot first, so a result that finishes
                // early can be stored by index without going out of range.
                listWrapper.ResultList.Add(default);
                // i is passed as an argument rather than captured by the lambda. A for-loop
                // variable is shared across iterations, so a captured i would hold its final value
                // when the callbacks run.
                _instance.StartCoroutine(LoadAddressableIndexedCallback(listWrapper.WrappedReferences[i], (loadedObject, index) =>
                {
                    listWrapper.ResultList[index] = loadedObject;
                    // Completions are counted instead of non-default entries, so a result that is
                    // null still counts as done.
                    loadedResults++;
                }, i));
            }

            // With an empty list both counts are zero, and the coroutine ends at once.
            yield return new WaitUntil(() =>
            {
                return loadedResults == listWrapper.ResultList.Count;
            });
        }
        /// <summary>
        /// Callback style loading method for loading addressable list with ordered result callbacks.
        /// This method has centralized ordering, so this method waits until all addressables are done loading before passing the result upwards
        /// </summary>
        /// <param name="assetReferences">Addressable references for loading purposes</param>
        /// <param name="callback">Callback function called after addressable list has been loaded</param>
        /// <typeparam name="T">Type of the loaded object</typeparam>
        public static void LoadAddressableListOrdered<T>(List<AssetReferenceT<T>> assetReferences, UnityAction<List<T>> callback) where T : Object
        {
            int loadedResults = 0;
            List<T> resultingList = new List<T>();
            VerifyInstance();
            for (int i = 0, l = assetReferences.Count; i < l; i++)
            {
                // Placeholder slot so that the index assignment below works whatever order the
                // loads finish in.
                resultingList.Add(default);
                // The index goes in by value for the same reason as in the wrapper overload above.
                _instance.StartCoroutine(LoadAddressableIndexedCallback(assetReferences[i],
                    (loadedObject, index) =>
                    {
                        resultingList[index] = loadedObject;
                        loadedResults++;

                        // The callback fires once, from whichever load completes last. With zero
                        // references it never fires.
                        if (loadedResults == assetReferences.Count)
                        {
                            callback?.Invoke(resultingList);
                        }
                    }, i));
            }
        }

        /// <summary>
        /// Instantiator coroutine for addressable assets, only suitable for game objects (Check InstantiateAssetAsync for arguments)
        /// </summary>
        /// <param name="wrapper">AddressableWrapper with a gameobject type</param>
        /// <param name="parent">Transform parent (Optional)</param>
        /// <param name="inWorldSpace">If the transform parenting should occur in world space (Optional)</param>
        public static IEnumerator InstantiateAddressable(AddressableWrapper<GameObject> wrapper,
            Transform parent = null, bool inWorldSpace = false)
        {
            //Request instantiate operation
            var instantiateOperation = wrapper.WrappedReference.InstantiateAsync(parent, inWorldSpace);
            // InstantiateAsync needs no prior load. The helper is not involved, so the caller runs
            // this coroutine themselves.
            yield return instantiateOperation;
            wrapper.Result = instantiateOperation.Result;
        }

        /// <summary>
        /// Callback style coroutine for instantiating addressable objects with callbacks
        /// </summary>
        /// <param name="assetReference">Addressable reference for instantiate purposes</param>
        /// <param name="callback">Callback function called after addressable has been loaded</param>
        /// <param name="parent">Transform parent (Optional)</param>
        /// <param name="inWorldSpace">If the transform parenting should occur in world space (Optional)</param>
        public static void InstantiateAddressable(AssetReferenceT<GameObject> assetReference, UnityAction<GameObject> callback,
            Transform parent = null, bool inWorldSpace = false)
        {
            VerifyInstance();
            _instance.StartCoroutine(InstantiateAddressable_Internal(assetReference, callback, parent, inWorldSpace));
        }

        /// <summary>
        /// Callback style coroutine for instantiating addressable objects with callbacks
        /// </summary>
        /// <param name="assetReference">Addressable reference for instantiate purposes</param>
        /// <param name="callback">Callback function called for each instantiated addressable</param>
        /// <param name="amount">Amount of gameobjects the addressable asset should be instantiated as</param>
        /// <param name="parent">Transform parent (Optional)</param>
        /// <param name="inWorldSpace">If the transform parenting should occur in world space (Optional)</param>
        public static void InstantiateAddressableMultiple(AssetReferenceT<GameObject> assetReference,
            UnityAction<GameObject> callback, int amount, Transform parent = null, bool inWorldSpace = false)
        {
            VerifyInstance();
            for (int i = 0; i < amount; i++)
            {
                // Each call to InstantiateAsync creates a separate instance, so the same reference
                // can be reused for every copy. The callback fires once per copy, in completion
                // order.
                _instance.StartCoroutine(InstantiateAddressable_Internal(assetReference, callback, parent, inWorldSpace));
            }
        }

        /// <summary>
        /// Callback style coroutine for instantiating addressable objects with callbacks
        /// </summary>
        /// <param name="assetReference">Addressable reference for instantiate purposes</param>
        /// <param name="callback">Callback function called after all addressables have been instantiated</param>
        /// <param name="amount">Amount of gameobjects the addressable asset should be instantiated as</param>
        /// <param name="parent">Transform parent (Optional)</param>
        /// <param name="inWorldSpace">If the transform parenting should occur in world space (Optional)</param>
        public static void InstantiateAddressableMultiple(AssetReferenceT<GameObject> assetReference,
            UnityAction<List<GameObject>> callback, int amount, Transform parent = null, bool inWorldSpace = false)
        {
            VerifyInstance();
            // Instances are collected in completion order. When amount is zero or negative, no
            // coroutine starts and the callback never fires.
            List<GameObject> resultingList = new List<GameObject>();
            for (int i = 0; i < amount; i++)
            {
                _instance.StartCoroutine(InstantiateAddressable_Internal(assetReference, (loadedObject) =>
                {
                    resultingList.Add(loadedObject);
                    if (resultingList.Count == amount)
                    {
                        callback?.Invoke(resultingList);
                    }
                }, parent, inWorldSpace));
            }
        }

        private static IEnumerator InstantiateAddressable_Internal(AssetReferenceT<GameObject> assetReference,
            UnityAction<GameObject> callback,
            Transform parent = null, bool inWorldSpace = false)
        {
            //Request instantiate operation
            var instantiateOperation = assetReference.InstantiateAsync(parent, inWorldSpace);
            yield return instantiateOperation;
            callback?.Invoke(instantiateOperation.Result);
        }

        public static void InstantiateAddressable(string guid, UnityAction<GameObject> callback,
            Transform parent = null, bool inWorldSpace = false)
        {
            // A new reference is built from the GUID on every call.
            InstantiateAddressable(new AssetReferenceGameObject(guid), callback, parent, inWorldSpace);
        }

        /// <summary>
        /// Releases instance locks (Able to be freed by garbage collector), only use if object has been instantiated with an addressable and no is no longer needed
        /// </summary>
        public static void ReleaseAddressable<T>(T objectToRelease)
        {
            // Releases whatever Addressables handle or object it is given, which lowers that
            // asset's reference count.
            UnityEngine.AddressableAssets.Addressables.Release(objectToRelease);
        }

        /// <summary>
        /// Releases instance locks, method of cleanup when an addressable has been instantiated
        /// </summary>
        public static void ReleaseAddressableInstance(GameObject objectToRelease)
        {
            // ReleaseInstance returns false for an object that Addressables did not instantiate.
            // Such an object is destroyed with a normal Destroy instead, so either way it is
            // removed.
            if (!UnityEngine.AddressableAssets.Addressables.ReleaseInstance(objectToRelease))
            {
                Destroy(objectToRelease);
            }
        }
    }
}
