// Stand-in for Unity's immediate-mode GUI (not the real engine): windows run at once, focus is tracked by name, text fields take typed KeyDown characters, what is drawn in Repaint passes is recorded in GUI.Drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum EventType { Layout, Repaint, KeyDown, KeyUp, Used }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public void Use() => type = EventType.Used;
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText;
            wordWrap = other.wordWrap; fontSize = other.fontSize;
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
    }

    public sealed class GUISkin
    {
        static GUIStyle Make(TextAnchor a, bool wrap) => new GUIStyle { alignment = a, wordWrap = wrap, normal = { textColor = Color.white } };
        public GUIStyle box { get; } = Make(TextAnchor.UpperCenter, false);
        public GUIStyle button { get; } = Make(TextAnchor.MiddleCenter, false);
        public GUIStyle label { get; } = Make(TextAnchor.UpperLeft, true);
        public GUIStyle textField { get; } = Make(TextAnchor.UpperLeft, false);
    }

    public sealed class GUILayoutOption { } // layout needs no geometry here, so options hold nothing

    public class TextEditor
    {
        public string text { get; set; } = "";
        public int cursorIndex { get; private set; }
        public void MoveTextEnd() => cursorIndex = (text ?? "").Length;
    }

    public class GUIUtility
    {
        static readonly Dictionary<(Type, int), object> states = new Dictionary<(Type, int), object>();
        public static int keyboardControl => GUI.focused == null ? 0 : GUI.IdOf(GUI.focused);
        public static object GetStateObject(Type t, int controlID)
        {
            if (!states.TryGetValue((t, controlID), out object o)) states[(t, controlID)] = o = Activator.CreateInstance(t);
            return o;
        }
        internal static void ResetState() => states.Clear();
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);
        public static readonly List<string> Drawn = new List<string>(); // stand-in: labels and textures drawn in this frame's Repaint passes
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        static GUISkin _skin;
        /// <summary>
        /// Made on first use, from any code, whereas Unity allows GUI.skin only inside OnGUI.
        /// </summary>
        public static GUISkin skin => _skin ??= new GUISkin();
        internal static string nextName, focused;
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal static bool IsRepaint => Event.current != null && Event.current.type == EventType.Repaint;
        internal static void Record(string s) { if (!string.IsNullOrEmpty(s) && (Event.current == null || IsRepaint)) Drawn.Add(s); }
        internal static string TakeName() { string n = nextName; nextName = null; return n; }
        internal static int IdOf(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Record(text);
            func(id);
            return clientRect;
        }
        public static void DragWindow(Rect position) { } // no pointer events in the stand-in, so nothing drags
        public static void Label(Rect position, string text, GUIStyle style) => Record(text);
        /// <summary>
        /// The image argument is ignored and nothing is drawn; only the rectangle and GUI.color are
        /// recorded. For example, a 10 by 20 rect at 0,0 in white gives "texture 0,0,10,20
        /// RGBA(1.000, 1.000, 1.000, 1.000)".
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) =>
            Record(string.Format(CultureInfo.InvariantCulture, "texture {0:0.##},{1:0.##},{2:0.##},{3:0.##} {4}", position.x, position.y, position.width, position.height, color));
        public static void SetNextControlName(string name) => nextName = name;
        public static void FocusControl(string name) => focused = string.IsNullOrEmpty(name) ? null : name;
        public static string GetNameOfFocusedControl() => focused ?? "";

        internal static void ResetState()
        {
            Drawn.Clear(); color = Color.white; depth = 0; _skin = null; nextName = focused = null; ids.Clear();
            Event.current = null; GUILayout.clicks.Clear();
        }
    }

    public class GUILayout
    {
        internal static readonly List<string> clicks = new List<string>();
        public static void Click(string label) => clicks.Add(label); // stand-in: the next non-Repaint Button(label) returns true once

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();

        // Layout groups need no geometry here.
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The scroll position comes back unchanged because no wheel or drag reaches it, while
        /// Unity's scroll view moves it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Record(text);
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.TakeName();
            GUI.Record(text);
            // Clicks are matched by label text, so among several buttons with one label, the first
            // drawn in a non-Repaint pass takes the click. Unity ties a click to the control under
            // the mouse.
            return !GUI.IsRepaint && clicks.Remove(text);
        }

        /// <summary>
        /// Only a focused field with a control name takes keys. Backspace cuts the last character
        /// and printable characters append, always at the end, while Unity edits at the cursor and
        /// handles arrows, selection and Delete.
        /// </summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            string name = GUI.TakeName();
            text ??= "";
            Event e = Event.current;
            if (name != null && name == GUI.focused)
            {
                if (e != null && e.type == EventType.KeyDown)
                {
                    if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                    else if (e.character >= ' ') { text += e.character; e.Use(); }
                }
                ((TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUI.IdOf(name))).text = text;
            }
            GUI.Record(text);
            return text;
        }
    }
}
