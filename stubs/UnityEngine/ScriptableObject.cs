// Stand-in for Unity's ScriptableObject (UnityEngine): data assets; CreateInstance runs Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)StandIn.Cloner.CreateLike(type);
            so.name = "";
            StandIn.Cloner.FillSerializedDefaults(so);
            StandIn.Engine.AwakenAsset(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _text = text; }
        public string text => _text;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(_text);
    }
}
