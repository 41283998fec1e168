// Stand-in for Addressables' operation handles (UnityEngine.ResourceManagement.AsyncOperations): an operation completes
// on the next frame (or at once with WaitForCompletion), raises Completed, and can be yielded from a coroutine (which goes
// on past an instantiation a frame later, once the new instance has had its Start, as in Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>One load or instantiation; the handles are views on it.</summary>
    internal sealed class AddressableOperation
    {
        internal readonly string DebugName, Key;
        internal readonly int Frame = StandIn.Engine.Frame;
        internal readonly bool IsInstance;
        internal int DoneFrame;
        readonly Func<object> _work;
        readonly List<(Delegate key, Action run)> _completed = new List<(Delegate, Action)>();
        internal object Result;
        internal AsyncOperationStatus Status;
        internal bool Done, Released;

        internal AddressableOperation(string kind, object key, bool isInstance, Func<object> work)
        {
            Key = key?.ToString(); DebugName = $"{kind}({Key})"; IsInstance = isInstance; _work = work;
            StandIn.AddressableCatalog.Pending.Add(this);
        }

        internal void Complete()
        {
            if (Done) return;
            Done = true;
            DoneFrame = StandIn.Engine.Frame;
            StandIn.AddressableCatalog.Pending.Remove(this);
            try { Result = _work(); Status = AsyncOperationStatus.Succeeded; }
            catch (Exception e) { Status = AsyncOperationStatus.Failed; Debug.LogError($"{e.Message} ({DebugName})"); }
            if (Status == AsyncOperationStatus.Succeeded) StandIn.AddressableCatalog.Track(this);
            var callbacks = _completed.ToArray();
            _completed.Clear();
            foreach (var (_, run) in callbacks) StandIn.AddressableCatalog.Run(run);
        }

        internal void AddCompleted(Delegate key, Action run)
        {
            if (key == null) return;
            if (Done) StandIn.AddressableCatalog.Defer(run);
            else _completed.Add((key, run));
        }

        /// <summary>Whether a coroutine yielding on it still waits.</summary>
        internal bool Waiting => !Done || IsInstance && DoneFrame == StandIn.Engine.Frame;

        internal void RemoveCompleted(Delegate key) => _completed.RemoveAll(c => c.key == key);

        internal void Release()
        {
            if (Released) return;
            Released = true;
            if (!Done) { Done = true; StandIn.AddressableCatalog.Pending.Remove(this); _completed.Clear(); }
            StandIn.AddressableCatalog.Untrack(this);
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly AddressableOperation Op;
        internal AsyncOperationHandle(AddressableOperation op) { Op = op; }

        public bool IsValid() => Op != null && !Op.Released;
        public bool IsDone => Op == null || Op.Done;
        /// <summary>
        /// On a handle with no operation, Status gives None and Result gives default here;
        /// Addressables throws on both for an invalid handle.
        /// </summary>
        public AsyncOperationStatus Status => Op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => Op != null && Op.Result is TObject t ? t : default;
        /// <summary>
        /// PercentComplete jumps straight from 0 to 1 in this stub, while Addressables reports
        /// fractional progress while a load runs.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public string DebugName => Op?.DebugName ?? "InvalidHandle";
        public TObject WaitForCompletion() { Op?.Complete(); return Result; }
        /// <summary>
        /// Releasing a handle with no operation, or releasing it again, does nothing here;
        /// Addressables throws for an invalid handle.
        /// </summary>
        public void Release() => Op?.Release();

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; Op?.AddCompleted(value, () => value(h)); }
            remove => Op?.RemoveCompleted(value);
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.Op);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => Op != null && Op.Waiting;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly AddressableOperation Op;
        internal AsyncOperationHandle(AddressableOperation op) { Op = op; }

        public bool IsValid() => Op != null && !Op.Released;
        public bool IsDone => Op == null || Op.Done;
        public AsyncOperationStatus Status => Op?.Status ?? AsyncOperationStatus.None;
        public object Result => Op?.Result;
        public float PercentComplete => IsDone ? 1f : 0f;
        public string DebugName => Op?.DebugName ?? "InvalidHandle";
        public object WaitForCompletion() { Op?.Complete(); return Result; }
        public void Release() => Op?.Release();
        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(Op);

        public event Action<AsyncOperationHandle> Completed
        {
            add { var h = this; Op?.AddCompleted(value, () => value(h)); }
            remove => Op?.RemoveCompleted(value);
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => Op != null && Op.Waiting;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>A scene loaded through Addressables (the game only imports the namespace).</summary>
    public struct SceneInstance
    {
        /// <summary>
        /// This stub's SceneInstance carries only Scene; Addressables' SceneInstance also offers
        /// activation of the loaded scene.
        /// </summary>
        public UnityEngine.SceneManagement.Scene Scene { get; internal set; }
    }
}
