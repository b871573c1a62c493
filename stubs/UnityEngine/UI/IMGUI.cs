// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin) as called from OnGUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public partial class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>Copies every setting of the other style (its state objects are copied, not shared).</summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }
            normal = CopyState(other.normal);
            hover = CopyState(other.hover);
            active = CopyState(other.active);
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

        private static GUIStyleState CopyState(GUIStyleState state)
        {
            return new GUIStyleState { background = state.background, textColor = state.textColor };
        }
    }

    public partial class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    /// <summary>Nothing is drawn. GUI.Button returns true when, in this frame, the left mouse button was
    /// released over its rect (GUI coordinates: origin top-left, y down), inside every open scroll
    /// view, while GUI.enabled.</summary>
    public static partial class GUI
    {
        private struct ScrollView
        {
            public Rect screenClip;
            public Vector2 offset;
        }

        private static readonly Stack<ScrollView> scrollViews = new Stack<ScrollView>();

        // A scroll view left open (e.g. by an exception in OnGUI) does not leak into the next frame.
        internal static void BeginFrame() => scrollViews.Clear();

        public static GUISkin skin { get; set; } = new GUISkin();
        public static bool enabled { get; set; } = true;

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return WasClicked(position);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return WasClicked(position);
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Vector2 offset = CurrentOffset();
            Rect screenRect = new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height);
            if (scrollViews.Count > 0)
            {
                screenRect = Intersect(screenRect, scrollViews.Peek().screenClip);
            }

            float maxX = Mathf.Max(0f, viewRect.width - position.width);
            float maxY = Mathf.Max(0f, viewRect.height - position.height);
            Vector2 clamped = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
            scrollViews.Push(new ScrollView
            {
                screenClip = screenRect,
                offset = new Vector2(position.x + offset.x - viewRect.x - clamped.x, position.y + offset.y - viewRect.y - clamped.y)
            });
            return clamped;
        }

        public static void EndScrollView()
        {
            if (scrollViews.Count > 0)
            {
                scrollViews.Pop();
            }
        }

        private static Vector2 CurrentOffset()
        {
            return scrollViews.Count > 0 ? scrollViews.Peek().offset : Vector2.zero;
        }

        private static bool WasClicked(Rect position)
        {
            if (!enabled || !InputState.KeyUp(KeyCode.Mouse0))
            {
                return false;
            }

            Vector2 mouse = InputState.MousePosition;
            Vector2 guiPoint = new Vector2(mouse.x, Screen.height - mouse.y);
            if (scrollViews.Count > 0 && !scrollViews.Peek().screenClip.Contains(guiPoint))
            {
                return false;
            }

            Vector2 offset = CurrentOffset();
            return new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height).Contains(guiPoint);
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float xMin = Mathf.Max(a.xMin, b.xMin);
            float yMin = Mathf.Max(a.yMin, b.yMin);
            float xMax = Mathf.Min(a.xMax, b.xMax);
            float yMax = Mathf.Min(a.yMax, b.yMax);
            return new Rect(xMin, yMin, Mathf.Max(0f, xMax - xMin), Mathf.Max(0f, yMax - yMin));
        }
    }
}
