// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout): nothing is painted; each
// OnGUI pass is kept as lines of text (a horizontal row is one line, a button shows as [text], a
// picture as #), and a button answers a click queued by EngineLoop.Click.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void DrawTexture(Rect position, Texture image) { /* nothing is painted */ }
    }

    public static class GUILayout
    {
        internal static List<string> lines = new List<string>();
        // The open groups, innermost on top: a row's cells for a horizontal group, null otherwise.
        private static readonly Stack<List<string>> groups = new Stack<List<string>>();
        internal static string clickText, clickWord;

        private static void Cell(string text)
        {
            if (groups.Count > 0 && groups.Peek() != null) groups.Peek().Add(text);
            else lines.Add(text);
        }

        public static void BeginArea(Rect screenRect, GUIStyle style) => groups.Push(null);
        public static void EndArea() => groups.Pop();

        public static void BeginHorizontal(params GUILayoutOption[] options) => groups.Push(new List<string>());
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => BeginHorizontal(options);

        public static void EndHorizontal()
        {
            var row = groups.Pop();
            if (row.Count > 0) Cell(string.Join("  ", row));
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => groups.Push(null);
        public static void EndVertical() => groups.Pop();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            groups.Push(null);
            return scrollPosition;
        }

        public static void EndScrollView() => groups.Pop();

        public static void Label(string text, params GUILayoutOption[] options) => Cell(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Cell(text);

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
            if (image != null) Cell("#");
        }

        // True for the queued click whose text matches, in a row holding its word when one is given.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            var row = groups.Count > 0 ? groups.Peek() : null;
            bool hit = clickText == text && (clickWord == null
                || (row != null && row.Any(cell => cell.Contains(clickWord, StringComparison.OrdinalIgnoreCase))));
            Cell("[" + text + "]");
            if (hit) clickText = null;
            return hit;
        }

        public static void Space(float pixels) { /* layout only: the text has no widths */ }
        public static void FlexibleSpace() { /* layout only: the text has no widths */ }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
