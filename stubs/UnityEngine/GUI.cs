// A stand-in for the Unity engine (no engine on these machines): immediate-mode GUI. Only the
// legacy StoneAgeHud draws with it, and no scene holds that HUD, so these members do nothing.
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
    }

    public sealed class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// The argument is ignored here, so the copy starts with fresh default states, whereas
        /// Unity's copy constructor takes every setting of the given style.
        /// </summary>
        public GUIStyle(GUIStyle other) { }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; }
        public RectOffset padding { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public sealed class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent();
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        /// <summary>Layout groups place controls in the engine; the stand-in places none.</summary>
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        /// <summary>
        /// Always false here, whereas in Unity it returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
    }
}
