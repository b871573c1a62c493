// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin); calls draw nothing and buttons are never pressed.
namespace UnityEngine
{
    public enum TextClipping
    {
        Overflow,
        Clip
    }

    public partial class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    /// <summary>Look of an IMGUI element; the fields are only kept.</summary>
    public partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; } = TextClipping.Overflow;

        private static GUIStyleState Copy(GUIStyleState state)
        {
            return new GUIStyleState { background = state.background, textColor = state.textColor };
        }
    }

    public partial class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    public static partial class GUI
    {
        private static GUISkin currentSkin;

        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get { return currentSkin != null ? currentSkin : (currentSkin = new GUISkin { name = "GameSkin" }); }
            set { currentSkin = value; }
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return false;
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return false;
        }

        /// <summary>Nothing scrolls here, so the scroll position comes back unchanged.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }
}
