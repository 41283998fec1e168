/*
 * Loads a prefab by key through AddressableWrapper and AddressableLoadHelper, checks that the
 * coroutine produced a separate copy under the given parent, then releases that copy and checks
 * that it now compares equal to null.
 */
using System.Collections;
using Peldedex.Addressables;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Tests
{
    // Job 72: an addressable asset is loaded and instantiated through the helper, and released again.
    public class AddressableLoadTests : Session
    {
        /// <summary>
        /// StartCoroutine needs a MonoBehaviour instance to run on; this empty one exists only to
        /// host the load coroutine.
        /// </summary>
        class Runner : MonoBehaviour { }

        [Fact]
        public void LoadsAndInstantiatesThroughWrappers()
        {
            GameObject prefab;
            using (Engine.BuildingAssets()) prefab = new GameObject("Window");
            AddressableCatalog.Register("window", prefab);
            var parent = new GameObject("Canvas").transform;

            var wrapper = new AddressableWrapper<GameObject>(new AssetReferenceGameObject("window"));
            var runner = new GameObject("Runner").AddComponent<Runner>();
            runner.StartCoroutine(AddressableLoadHelper.InstantiateAddressable(wrapper, parent, false));
            Engine.Run(0.1f);

            Assert.NotNull(wrapper.Result);
            // The result must be a new instance, not the registered prefab handed back unchanged.
            Assert.NotSame(prefab, wrapper.Result);
            Assert.Same(parent, wrapper.Result.transform.parent);

            AddressableLoadHelper.ReleaseAddressableInstance(wrapper.Result);
            Engine.Step();
            // This uses == rather than Assert.Null because UnityEngine.Object's equality operator
            // treats a destroyed object as null even while the reference is still held.
            Assert.True(wrapper.Result == null);
        }
    }
}
