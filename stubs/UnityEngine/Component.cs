// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): the component side of the object model,
// enabled/disabled with OnEnable/OnDisable, coroutines and Invoke run by StandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        [NonSerialized] internal bool _awoken, _enabledCalled, _started;
        internal bool _alive => !_destroyed;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?._transform;
        public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => _gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => _gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (_gameObject != null && _gameObject.IsLive && _gameObject.activeInHierarchy && _awoken)
                {
                    if (value) StandIn.Engine.Enable(this); else StandIn.Engine.Disable(this);
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && _gameObject != null && _gameObject.activeInHierarchy && _enabledCalled;
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)StandIn.Engine.FindMessage(GetType(), methodName, 0).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) => StandIn.Engine.StopCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => StandIn.Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => StandIn.Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => StandIn.Engine.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke() => StandIn.Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => StandIn.Engine.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => StandIn.Engine.IsInvoking(this, methodName);

    }
}
