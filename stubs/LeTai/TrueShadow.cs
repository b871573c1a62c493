// Stand-in for the TrueShadow UI asset: shadow settings and its interaction animation settings (state only, nothing is drawn).
using UnityEngine;
using UnityEngine.EventSystems;

namespace LeTai.TrueShadow
{
    public partial class TrueShadow : UIBehaviour
    {
        public float Size { get; set; } = 32f;
        public float OffsetAngle { get; set; } = 90f;
        public float OffsetDistance { get; set; } = 8f;
        public Color Color { get; set; } = new Color(0f, 0f, 0f, 0.35f);
    }

    /// <summary>Target shadow values for the selected, hover and clicked states.</summary>
    public partial class TrueShadowInteractionAnimation : MonoBehaviour
    {
        public float smoothTime = 0.05f;
        public bool autoDeselect;

        public float selectedSize;
        public float selectedDistance;
        public Color selectedColor;

        public float hoverSize;
        public float hoverDistance;
        public Color hoverColor;

        public float clickedSize;
        public float clickedDistance;
        public Color clickedColor;
    }
}
