// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin). It draws nothing: a window runs
// its function, window titles and labels are recorded in GUI.Drawn, and the button, toggle or toolbar/grid item
// whose text the host names in GUI.Click is clicked once.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal = new(), onNormal = new(), focused = new(), onFocused = new(),
            hover = new(), onHover = new(), active = new(), onActive = new();
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public RectOffset padding = new(0, 0, 0, 0), border = new(0, 0, 0, 0);

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); onNormal = other.onNormal.Copy(); focused = other.focused.Copy(); onFocused = other.onFocused.Copy();
            hover = other.hover.Copy(); onHover = other.onHover.Copy(); active = other.active.Copy(); onActive = other.onActive.Copy();
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; padding = other.padding; border = other.border;
        }

        public static GUIStyle none { get; } = new GUIStyle();
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle window = new(), label = new(), toggle = new(), button = new(),
            horizontalSlider = new(), horizontalSliderThumb = new(), scrollView = new(), verticalScrollbar = new();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        public static GUISkin skin { get; set; } = new GUISkin();
        /// <summary>Window titles and labels drawn since the host last cleared it.</summary>
        public static readonly List<string> Drawn = new();
        /// <summary>The text of the button, toggle or toolbar/grid item the host clicks next; cleared once clicked.</summary>
        public static string Click;

        /// <summary>
        /// This is empty, so windows cannot be dragged here, unlike in Unity.
        /// </summary>
        public static void DragWindow(Rect position) { }

        internal static bool Clicked(string text)
        {
            if (Click == null || text.Trim() != Click) return false;
            Click = null;
            return true;
        }
    }

    public static class GUILayout
    {
        private static readonly GUILayoutOption Option = new();

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add(text);
            func(id);
            // The rect is returned unchanged; Unity's layout resizes it to fit the window's
            // contents.
            return screenRect;
        }

        /// <summary>
        /// The size is ignored, and every option is the same object.
        /// </summary>
        public static GUILayoutOption Width(float width) => Option;
        public static GUILayoutOption Height(float height) => Option;
        /// <summary>
        /// The scroll position never changes here.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, bool alwaysH, bool alwaysV, GUIStyle h, GUIStyle v, params GUILayoutOption[] options) => pos;
        public static void EndScrollView() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Clicked(text) ? !value : value;
        /// <summary>
        /// This always returns value, so no slider can be moved here.
        /// </summary>
        public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] options) => value;
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => Pick(selected, texts);
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => Pick(selected, texts);

        private static int Pick(int selected, string[] texts)
        {
            int i = System.Array.FindIndex(texts, GUI.Clicked);
            return i < 0 ? selected : i;
        }
    }
}
