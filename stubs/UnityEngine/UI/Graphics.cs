// Stand-in for the Unity engine: UI graphics (Graphic, MaskableGraphic, VertexHelper, Image, Text, Shadow/Outline, RectMask2D).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Collects the vertices and triangles that a Graphic's OnPopulateMesh emits.</summary>
    public partial class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            vertices.Add(new UIVertex { position = position, color = color, uv0 = new Vector4(uv0.x, uv0.y, 0f, 0f) });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        internal UIVertex[] GetVertices() => vertices.ToArray();
        internal int[] GetIndices() => indices.ToArray();
    }

    /// <summary>Base of every drawable UI element. Nothing is drawn; the mesh that OnPopulateMesh builds
    /// is kept in LastMeshVertices/LastMeshIndices. A Graphic rebuilds at the end of a frame (or on
    /// Canvas.ForceUpdateCanvases) when it was marked dirty or its rect changed, while active and enabled.</summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> enabledGraphics = new List<Graphic>();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;
        private bool verticesDirty = true;
        private bool hasBuilt;
        private Rect lastBuiltRect;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            get => m_Material;
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest Canvas at or above this object.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>Vertices of the last mesh built by OnPopulateMesh (empty before the first build).</summary>
        public UIVertex[] LastMeshVertices { get; private set; } = new UIVertex[0];

        /// <summary>Triangle indices of the last mesh built by OnPopulateMesh (three per triangle).</summary>
        public int[] LastMeshIndices { get; private set; } = new int[0];

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
        }

        /// <summary>Nothing is rendered, so a material change needs no work.</summary>
        public virtual void SetMaterialDirty()
        {
        }

        public Rect GetPixelAdjustedRect()
        {
            RectTransform rect = rectTransform;
            return rect != null ? rect.rect : default(Rect);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledGraphics.Contains(this))
            {
                enabledGraphics.Add(this);
            }
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            enabledGraphics.Remove(this);
            base.OnDisable();
        }

        /// <summary>Default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect rect = GetPixelAdjustedRect();
            Color32 vertexColor = color;
            vh.Clear();
            vh.AddVert(new Vector3(rect.xMin, rect.yMin, 0f), vertexColor, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(rect.xMin, rect.yMax, 0f), vertexColor, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(rect.xMax, rect.yMax, 0f), vertexColor, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(rect.xMax, rect.yMin, 0f), vertexColor, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal static void RebuildDirtyGraphics()
        {
            enabledGraphics.RemoveAll(graphic => graphic == null);
            foreach (Graphic graphic in enabledGraphics.ToArray())
            {
                if (graphic != null && graphic.IsActive())
                {
                    graphic.RebuildIfNeeded();
                }
            }
        }

        private void RebuildIfNeeded()
        {
            Rect rect = GetPixelAdjustedRect();
            if (!verticesDirty && hasBuilt && rect == lastBuiltRect)
            {
                return;
            }

            var helper = new VertexHelper();
            OnPopulateMesh(helper);
            LastMeshVertices = helper.GetVertices();
            LastMeshIndices = helper.GetIndices();
            lastBuiltRect = rect;
            hasBuilt = true;
            verticesDirty = false;
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        private Sprite m_Sprite;
        private Type m_Type = Type.Simple;
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get => m_Type;
            set
            {
                if (m_Type == value)
                {
                    return;
                }
                m_Type = value;
                SetVerticesDirty();
            }
        }

        /// <summary>0..1; only shapes the look of a Filled image.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (m_FillAmount == clamped)
                {
                    return;
                }
                m_FillAmount = clamped;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect { get; set; }
    }

    /// <summary>Legacy UI text: keeps the text settings; no glyphs are laid out, so its mesh is empty.</summary>
    public partial class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set
            {
                string newText = value ?? string.Empty;
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                SetVerticesDirty();
            }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool supportRichText { get; set; } = true;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    /// <summary>Base of the mesh effects; the effect itself is not drawn.</summary>
    public abstract partial class BaseMeshEffect : UIBehaviour
    {
    }

    public partial class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public partial class Outline : Shadow
    {
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}
