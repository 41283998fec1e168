// Building blocks of the UI prefabs, as the editor's UI menu makes them: rect objects, TextMeshPro texts carrying a
// localization term, blank images and buttons (Unity Button + the game's UIButton).
using I2.Loc;
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class UIParts
    {
        /// <summary>Adds a term to the English table; returns the term.</summary>
        public static string Term(string term, string text)
        {
            StandIn.Localization.AddTerm("en", term, text);
            return term;
        }

        public static GameObject UiRect(this GameObject parent, string name) => parent.Child(name, typeof(RectTransform));

        /// <summary>A text; with a term it carries a Localize that writes the translation into it.</summary>
        public static TextMeshProUGUI UiText(this GameObject parent, string name, string term = null, string text = "")
        {
            var go = parent.UiRect(name);
            var t = go.Add<TextMeshProUGUI>();
            t.text = text;
            if (term != null) go.Add<Localize>(("mTerm", term));
            return t;
        }

        public static Image UiImg(this GameObject parent, string name)
        {
            var img = parent.UiRect(name).Add<Image>();
            img.sprite = Make.Blank;
            return img;
        }

        /// <summary>A button: blank image, Unity Button, the game's UIButton (or a subclass) and a label.</summary>
        public static T UiButton<T>(this GameObject parent, string name, string labelTerm = null, bool interactable = true) where T : UIButton
        {
            var go = parent.UiRect(name);
            go.Add<Image>().sprite = Make.Blank;
            var button = go.Ensure<Button>(("m_Interactable", interactable));
            var ui = go.Ensure<T>(("_button", button));
            if (labelTerm != null) go.UiText("Label", labelTerm);
            return ui;
        }

        public static UIButton UiButton(this GameObject parent, string name, string labelTerm = null, bool interactable = true) =>
            parent.UiButton<UIButton>(name, labelTerm, interactable);

        /// <summary>A tween's steps as the inspector holds them: a list of the game's internal step data (MoveData, ScaleData,
        /// FadeData), each with its fields.</summary>
        public static System.Collections.IList Steps(string type, params (string field, object value)[][] steps) =>
            HubSerialized.List(HubSerialized.Type(type), System.Array.ConvertAll(steps, step => HubSerialized.New(HubSerialized.Type(type), step)));

        /// <summary>A window prefab: the game's window class on a rect with its CanvasGroup, registered under its key.</summary>
        public static T Window<T>(string key, string name, System.Action<GameObject, T> fill) where T : UIWindow
        {
            T window = null;
            var prefab = Make.Prefab(name, go =>
            {
                go.Ensure<CanvasGroup>();
                window = go.Ensure<T>();
                go.UiImg("Background");
                fill?.Invoke(go, window);
            }, typeof(RectTransform));
            Make.Addressable(key, prefab);
            return window;
        }
    }
}
