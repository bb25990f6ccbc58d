// A stand-in for the Unity engine (no engine on these machines): immediate-mode GUI. Nothing is
// laid out or drawn; labels and buttons drawn in OnGUI join EngineLoop.VisibleTexts, and a button
// reports the click that EngineLoop.ClickButton scripted for it.
using System;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public sealed class RectOffset
    {
        internal readonly int Left, Right, Top, Bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>A copy whose states can change without touching the original's.</summary>
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            onFocused = other.onFocused.Copy();
            margin = other.margin;
            padding = other.padding;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public sealed class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(float width, float height)
        {
            Width = width;
            Height = height;
        }

        internal float Width { get; }
        internal float Height { get; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width, -1f);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(-1f, height);

        /// <summary>Layout groups place controls in the engine; the stand-in places none.</summary>
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            if (!string.IsNullOrEmpty(text)) EngineLoop.GuiTexts.Add(text);
        }

        /// <summary>True once, when EngineLoop.ClickButton asked for a button whose text contains this one's.</summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Label(text, style, options);
            string click = EngineLoop.PendingGuiClick;
            if (click == null || text == null || !text.Contains(click, StringComparison.Ordinal)) return false;
            EngineLoop.PendingGuiClick = null;
            return true;
        }
    }
}
