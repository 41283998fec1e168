// The hub's building blocks, as its prefabs are put together in the editor: labels, localized labels, buttons,
// world-space prompts and the trigger ranges of the hub's objects.
using Peldedex.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class HubKit
    {
        public const string Language = "en";

        /// <summary>A term of the game's language table.</summary>
        public static I2.Loc.LocalizedString Term(string term, string text)
        {
            Localization.AddTerm(Language, term, text);
            return new I2.Loc.LocalizedString(term);
        }

        public static GameObject Panel(this GameObject parent, string name) => parent.Child(name, typeof(RectTransform));

        public static TextMeshProUGUI Label(this GameObject parent, string name, string text = "")
        {
            var go = parent.Child(name, typeof(RectTransform));
            var label = go.Add<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A label whose text comes from a term (the Localize component writes it when enabled or set).</summary>
        public static I2.Loc.Localize Localized(this GameObject parent, string name, string term = null)
        {
            var label = parent.Label(name);
            return label.gameObject.Add<I2.Loc.Localize>(("mTerm", term));
        }

        public static Image Picture(this GameObject parent, string name)
        {
            var go = parent.Child(name, typeof(RectTransform));
            return go.Add<Image>(("m_Sprite", Make.Blank));
        }

        /// <summary>A button of the game's UI: a Unity button relayed by a UIButton, with its label.</summary>
        public static UIButton Button(this GameObject parent, string name, string label) => parent.Button<UIButton>(name, label);

        public static T Button<T>(this GameObject parent, string name, string label) where T : UIButton
        {
            var go = parent.Child(name, typeof(RectTransform));
            go.Add<Image>(("m_Sprite", Make.Blank));
            var button = go.Add<Button>();
            var uiButton = go.Add<T>(("_button", button));
            go.Label("Label", label);
            return uiButton;
        }

        /// <summary>A window prefab of one of the game's UIWindow classes (with its CanvasGroup), registered as addressable.</summary>
        public static UnityEngine.AddressableAssets.AssetReferenceGameObject Window<T>(string key, System.Action<GameObject, T> fill, params (string, object)[] fields) where T : UIWindow
        {
            var prefab = Make.Prefab(key, go =>
            {
                go.Add<CanvasGroup>();
                var window = go.Add<T>(("_openDuration", 0.1f), ("_closeDuration", 0.1f));
                foreach (var (field, value) in fields) window.Set(field, value);
                fill?.Invoke(go, window);
            }, typeof(RectTransform));
            return Make.Addressable(key, prefab);
        }

        /// <summary>A round trigger that reports the hero's colliders (EventCollider) to its owner.</summary>
        public static EventCollider Range(this GameObject parent, string name, float radius)
        {
            var go = parent.Child(name);
            go.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", radius));
            return go.Add<EventCollider>(("_interactingLayers", (LayerMask)HeroMask));
        }

        /// <summary>The layer of the hero's colliders (the player's layer; his skills' activation area is a sensor on another).</summary>
        public static int HeroMask => 1 << PlayerLayers.Player;
    }
}

namespace Host
{
    /// <summary>Serialized values of types the game keeps to itself (private or internal), as the inspector writes them.</summary>
    public static class HubSerialized
    {
        public static System.Type Type(System.Type owner, string nested) =>
            owner.GetNestedType(nested, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static System.Type Type(string name) => typeof(Hero).Assembly.GetType(name, true);

        public static object New(System.Type type, params (string field, object value)[] fields)
        {
            object o = System.Activator.CreateInstance(type, true);
            foreach (var (field, value) in fields) StandIn.Serialized.Field(type, field).SetValue(o, value);
            return o;
        }

        public static System.Collections.IList List(System.Type type, params object[] items)
        {
            var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
            foreach (var item in items) list.Add(item);
            return list;
        }
    }
}
