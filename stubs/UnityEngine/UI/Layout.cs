// Stand-in for the Unity engine: UI layout and canvas helpers (CanvasScaler, GraphicRaycaster, ScrollRect, layout groups, LayoutElement).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sets the Canvas scaleFactor from the screen size: ScaleWithScreenSize blends the width and
    /// height ratios to the reference resolution (MatchWidthOrHeight, logarithmically), or takes the
    /// smaller (Expand) or larger (Shrink) ratio; ConstantPixelSize gives 1.</summary>
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set { m_UiScaleMode = value; Handle(); }
        }

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set { m_ReferenceResolution = value; Handle(); }
        }

        public ScreenMatchMode screenMatchMode
        {
            get => m_ScreenMatchMode;
            set { m_ScreenMatchMode = value; Handle(); }
        }

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set { m_MatchWidthOrHeight = value; Handle(); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        private void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }

            float factor = 1f;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0f && m_ReferenceResolution.y > 0f
                && Screen.width > 0 && Screen.height > 0)
            {
                float widthRatio = Screen.width / m_ReferenceResolution.x;
                float heightRatio = Screen.height / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand:
                        factor = Mathf.Min(widthRatio, heightRatio);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Mathf.Max(widthRatio, heightRatio);
                        break;
                    default:
                        float logWidth = (float)System.Math.Log(widthRatio, 2.0);
                        float logHeight = (float)System.Math.Log(heightRatio, 2.0);
                        float blend = Mathf.Clamp01(m_MatchWidthOrHeight);
                        factor = (float)System.Math.Pow(2.0, logWidth + (logHeight - logWidth) * blend);
                        break;
                }
            }

            if (canvas.scaleFactor != factor)
            {
                canvas.scaleFactor = factor;
            }
        }
    }

    public abstract partial class BaseRaycaster : UIBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
    }

    /// <summary>Scroll view settings; the content is not moved.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;

        private float m_VerticalNormalizedPosition = 1f;

        public float verticalNormalizedPosition
        {
            get => m_VerticalNormalizedPosition;
            set => m_VerticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }

    /// <summary>Layout settings; children are not arranged.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; } = Constraint.Flexible;
        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Layout size overrides; -1 means unset.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }
}
