// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUIStyle, GUISkin): each OnGUI pass records the
// labels and buttons it draws; the host reads them and clicks a button by its text (StandIn.ImGui).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public bool wordWrap;
        public int fontSize;
        public bool richText;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { wordWrap = other.wordWrap; fontSize = other.fontSize; richText = other.richText; } }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle(), button = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color = Color.white;
        public static bool enabled = true;
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => StandIn.ImGui.Button(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => StandIn.ImGui.Button(text);
        public static void Label(string text, params GUILayoutOption[] options) => StandIn.ImGui.Drawn.Add(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => StandIn.ImGui.Drawn.Add(text);
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }

    public sealed class GUILayoutOption { }
}

namespace StandIn
{
    public static class ImGui
    {
        /// <summary>What the last OnGUI pass drew (labels and button texts).</summary>
        public static List<string> Drawn { get; private set; } = new List<string>();
        static string _click;
        /// <summary>The button of this text is pressed during the next OnGUI pass.</summary>
        public static void Click(string text) => _click = text;
        internal static bool Button(string text)
        {
            Drawn.Add(text);
            if (_click != text) return false;
            _click = null;
            return true;
        }
        internal static void BeginPass() => Drawn = new List<string>();
    }
}
