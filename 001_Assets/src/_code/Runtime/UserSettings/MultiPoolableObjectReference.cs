/*
 * A ScriptableObject poolable reference that also holds linked sub-references; LevelPoolUpdater
 * routes it to the typed starting-pool overloads.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Pooling/Multi Poolable Object Reference")]
public class MultiPoolableObjectReference : PoolableObjectReference
{
    [SerializeField, Header("LinkedObjects")]
    protected List<PoolableObjectReference> _subPoolableObjectReferences = new();

    /// <summary>
    /// Returns the serialized list itself, so callers see and affect the live contents.
    /// </summary>
    public virtual List<PoolableObjectReference> GetSubPoolableObjectReferences() => _subPoolableObjectReferences;
}
