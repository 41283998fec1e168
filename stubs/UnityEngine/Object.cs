// Stand-in for Unity's Object (UnityEngine): names, destroyed objects compare equal to null, Destroy at the end of the
// frame, DontDestroyOnLoad, Instantiate (a real clone, see StandIn.Cloner) and the Find functions over live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int _nextId = 1;
        [NonSerialized] internal int _id = _nextId++;
        internal static int NextId() => _nextId++;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal string _name;

        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        internal static bool IsAlive(Object o) => o is not null && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive && !bAlive) return true;
            if (!aAlive || !bAlive) return false;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            StandIn.Engine.ScheduleDestroy(obj, t);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // For a child object this moves its whole root hierarchy into the kept scene. Unity
            // keeps only root objects or components on them, and for anything else it warns and
            // keeps nothing.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)StandIn.Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)StandIn.Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)StandIn.Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)StandIn.Cloner.Instantiate(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => StandIn.Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => StandIn.Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => StandIn.Cloner.Instantiate(original, null, true, position, rotation);

        static IEnumerable<T> LiveOfType<T>(bool includeInactive) where T : class
        {
            foreach (var o in StandIn.Engine.LiveObjects())
            {
                if (o is T t)
                {
                    if (!includeInactive)
                    {
                        if (o is GameObject g && !g.activeInHierarchy) continue;
                        if (o is Component c && !c.gameObject.activeInHierarchy) continue;
                        if (o is Behaviour b && !b.enabled) continue;
                    }
                    yield return t;
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object => LiveOfType<T>(false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => LiveOfType<T>(includeInactive).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => LiveOfType<T>(false).FirstOrDefault();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => LiveOfType<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => LiveOfType<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => LiveOfType<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => LiveOfType<T>(includeInactive).ToArray();
        /// <summary>
        /// The sort mode is ignored, so InstanceID gives the same live-object order as None. Unity
        /// sorts the result by instance ID when asked for InstanceID. The overload below ignores it
        /// too.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => LiveOfType<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => LiveOfType<T>(inactive == FindObjectsInactive.Include).ToArray();
    }
}
