// Stand-in for the Unity engine: canvas-side UI types (Canvas, CanvasGroup, CanvasRenderer, text enums, UIVertex, RectOffset).
using System.Collections.Generic;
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
    public sealed partial class CanvasRenderer : Component
    {
    }

    /// <summary>Fades and gates a UI subtree. Selectable.IsInteractable honours interactable.</summary>
    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>Root of a UI tree. A root screen-space canvas sizes its RectTransform to the screen
    /// divided by scaleFactor; dirty Graphics rebuild their meshes at the end of every frame.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        private static readonly List<Canvas> enabledCanvases = new List<Canvas>();
        private RenderMode mode = RenderMode.ScreenSpaceOverlay;
        private float scale = 1f;

        static Canvas()
        {
            UIFrameUpdate.Hook();
        }

        public RenderMode renderMode
        {
            get => mode;
            set
            {
                mode = value;
                UpdateRootRect();
            }
        }

        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        public float scaleFactor
        {
            get => scale;
            set
            {
                scale = value > 0f ? value : 1f;
                UpdateRootRect();
            }
        }

        private bool isRootCanvas
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<Canvas>() == null;
            }
        }

        /// <summary>Sizes the canvases and rebuilds every dirty Graphic now.</summary>
        public static void ForceUpdateCanvases()
        {
            UIFrameUpdate.Run();
        }

        private void OnEnable()
        {
            if (!enabledCanvases.Contains(this))
            {
                enabledCanvases.Add(this);
            }
            UpdateRootRect();
        }

        private void OnDisable()
        {
            enabledCanvases.Remove(this);
        }

        internal static void UpdateAllRootRects()
        {
            foreach (Canvas canvas in enabledCanvases.ToArray())
            {
                if (canvas != null)
                {
                    canvas.UpdateRootRect();
                }
            }
        }

        private void UpdateRootRect()
        {
            if (mode == RenderMode.WorldSpace || !isRootCanvas)
            {
                return;
            }

            RectTransform rect = transform as RectTransform;
            if (rect == null)
            {
                return;
            }

            float width = Screen.width;
            float height = Screen.height;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width / scale, height / scale);
            rect.localScale = new Vector3(scale, scale, scale);
            rect.position = new Vector3(width * 0.5f, height * 0.5f, 0f);
        }
    }

    /// <summary>End-of-frame UI pass: canvas sizing first, then dirty Graphic meshes.</summary>
    internal static class UIFrameUpdate
    {
        private static bool hooked;

        internal static void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.EndOfFrame += Run;
            }
        }

        internal static void Run()
        {
            Canvas.UpdateAllRootRects();
            Graphic.RebuildDirtyGraphics();
        }
    }
}
