// Stand-in for the Unity engine: canvas-side UI types (Canvas, CanvasGroup, CanvasRenderer, text enums, UIVertex, RectOffset).
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    /// <summary>One vertex of a UI mesh, as built by VertexHelper.</summary>
    public partial struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    [System.Serializable]
    public partial class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    /// <summary>Marker component that Unity puts beside every Graphic; nothing is drawn here.</summary>
    public partial class CanvasRenderer : Component
    {
    }

    /// <summary>Fades and gates a UI subtree. Selectable.IsInteractable honours interactable.</summary>
    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>Root of a UI tree (render settings are state only). Canvas.ForceUpdateCanvases and the
    /// end of every frame rebuild the meshes of dirty Graphics.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        private float scale = 1f;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        /// <summary>Set by a CanvasScaler on the same object; always above 0.</summary>
        public float scaleFactor
        {
            get => scale;
            set => scale = value > 0f ? value : 1f;
        }

        /// <summary>Rebuilds every dirty Graphic now.</summary>
        public static void ForceUpdateCanvases()
        {
            Graphic.RebuildDirtyGraphics();
        }
    }
}
