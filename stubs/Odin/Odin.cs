// Stand-in for Odin Inspector and Serializer (Sirenix): the serialized base classes are plain MonoBehaviour and
// ScriptableObject here, and the attributes are declarations only.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }
    public abstract class SerializedScriptableObject : ScriptableObject { }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PreviouslySerializedAsAttribute : Attribute { public PreviouslySerializedAsAttribute(string name) { } }
}

namespace Sirenix.Utilities
{
    // The game imports this namespace but calls none of its extensions.
    internal static class NamespaceAnchor { }
}
