// Stand-in for Unity's immediate-mode GUI and Gizmos: nothing is drawn; the engine stand-in
// calls OnGUI each frame (not OnDrawGizmos), and an IMGUI button is clicked when the device
// stand-in presses its label.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityStandIn
{
    public static class GUIStandIn
    {
        static readonly HashSet<string> drawn = new HashSet<string>();
        static readonly HashSet<string> shown = new HashSet<string>();
        static string clicked;

        // The buttons the last OnGUI pass drew.
        public static bool Shows(string label)
        {
            return shown.Contains(label);
        }

        // The next OnGUI pass sees the button of that label clicked.
        public static void Click(string label)
        {
            clicked = label;
        }

        internal static void BeginFrame()
        {
            shown.Clear();
            shown.UnionWith(drawn);
            drawn.Clear();
        }

        internal static bool Button(string label)
        {
            drawn.Add(label);
            // The click is cleared when taken, so only the first button of that label in a pass
            // returns true.
            if (clicked != label)
                return false;
            clicked = null;
            return true;
        }
    }
}

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUIStandIn.Button(text); }
        /// <summary>
        /// The text comes back unchanged, so nothing typed ever reaches a field in this stub,
        /// unlike Unity, which returns the text as the user edited it.
        /// </summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return GUIStandIn.Button(text); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
