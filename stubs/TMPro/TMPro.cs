// Stand-in for TextMesh Pro: TMP_Text / TextMeshProUGUI text state, font asset and style enums.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        MidlineLeft = 4097
    }

    public partial class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>Keeps the text settings; no glyphs are laid out, so its mesh is empty.</summary>
    public abstract partial class TMP_Text : MaskableGraphic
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

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }

        /// <summary>
        /// Clears the mesh and draws nothing, unlike TextMesh Pro, which builds the text's glyph
        /// geometry here.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
