// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle): see README.md.
// Nothing is drawn: each frame's OnGUI controls are recorded so that the start can show them,
// and Press(text) makes the next OnGUI button of that text return true once.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public sealed class Control
        {
            public string kind, text;
            public bool enabled;
        }

        static readonly List<Control> recorded = new List<Control>();
        static string pending;

        public static bool enabled { get; set; } = true;

        /// <summary>The controls of the last OnGUI pass.</summary>
        public static IReadOnlyList<Control> Recorded { get { return recorded; } }

        /// <summary>The next enabled OnGUI button with this text is clicked.</summary>
        public static void Press(string text) { pending = text; }

        internal static void BeginFrame() { recorded.Clear(); enabled = true; }

        internal static bool Record(string kind, string text)
        {
            recorded.Add(new Control { kind = kind, text = text, enabled = enabled });
            if (kind != "button" || !enabled || pending != text) return false;
            pending = null;
            return true;
        }

        public static bool Button(Rect position, string text) { return Record("button", text); }
        public static void Label(Rect position, string text) { Record("label", text); }
        public static void Box(Rect position, string text) { Record("box", text); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("box", text); }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Record("button", text); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("label", text); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
    }
}
