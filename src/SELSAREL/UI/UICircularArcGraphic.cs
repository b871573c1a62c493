/*
 * Draws a ring-shaped arc as a UI mesh whose visible length follows a fill fraction, with
 * transparent soft edges on both rims. Setters clamp their values and call SetVerticesDirty, and
 * Unity's UI then calls OnPopulateMesh to rebuild the mesh from the fields and the rect size. The
 * arc runs clockwise from startAngle through arcDegrees, and a lower fillAmount trims it from the
 * start side.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.UI
{
    [AddComponentMenu("")]
    public sealed class UICircularArcGraphic : MaskableGraphic
    {
        [Min(1f)] [SerializeField] private float thickness = 10f;
        [SerializeField] private float startAngle = 90f;
        [Range(30f, 360f)] [SerializeField] private float arcDegrees = 300f;
        [Range(0f, 1f)] [SerializeField] private float fillAmount = 1f;
        [Range(48, 360)] [SerializeField] private int segments = 240;
        [Range(0f, 3f)] [SerializeField] private float edgeSoftness = 1f;

        public float Thickness
        {
            get => thickness;
            set
            {
                thickness = Mathf.Max(1f, value);
                SetVerticesDirty();
            }
        }

        public float StartAngle
        {
            get => startAngle;
            set
            {
                startAngle = value;
                SetVerticesDirty();
            }
        }

        public int Segments
        {
            get => segments;
            set
            {
                segments = Mathf.Clamp(value, 48, 360);
                SetVerticesDirty();
            }
        }

        public float EdgeSoftness
        {
            get => edgeSoftness;
            set
            {
                edgeSoftness = Mathf.Clamp(value, 0f, 3f);
                SetVerticesDirty();
            }
        }

        public float ArcDegrees
        {
            get => arcDegrees;
            set
            {
                arcDegrees = Mathf.Clamp(value, 30f, 360f);
                SetVerticesDirty();
            }
        }

        public float FillAmount
        {
            get => fillAmount;
            set
            {
                float clampedValue = Mathf.Clamp01(value);
                // Skips the rebuild when the fill has not really changed, so setting the same
                // value every frame is cheap.
                if (Mathf.Approximately(fillAmount, clampedValue))
                    return;

                fillAmount = clampedValue;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();

            // An empty fill produces no vertices at all.
            if (fillAmount <= 0f)
                return;

            Rect rect = GetPixelAdjustedRect();
            // Radii, outside in, for a 100x100 rect with thickness 10 and softness 1:
            // outerEdgeRadius 50 (transparent), outerVisibleRadius 49 and innerEdgeRadius 41
            // (opaque), innerVisibleRadius 40 (transparent).
            float outerRadius = Mathf.Max(0f, Mathf.Min(rect.width, rect.height) * 0.5f);
            // Softness is capped at 45% of thickness so the two fades together never fill the
            // whole band.
            float softness = Mathf.Min(Mathf.Max(0f, edgeSoftness), thickness * 0.45f);
            float outerEdgeRadius = outerRadius;
            float outerVisibleRadius = Mathf.Max(0f, outerRadius - softness);
            float innerVisibleRadius = Mathf.Max(0f, outerRadius - thickness);
            float innerEdgeRadius = Mathf.Min(outerVisibleRadius, innerVisibleRadius + softness);
            if (outerRadius <= 0f || innerVisibleRadius >= outerRadius)
                return;

            // Segment count scales with the shown part of a full circle: 240 × 300/360 × 0.5 =
            // 100, and is never below 1.
            int visibleSegments = Mathf.Max(1, Mathf.CeilToInt(segments * (arcDegrees / 360f) * fillAmount));
            float visibleArcDegrees = arcDegrees * fillAmount;
            float hiddenArcDegrees = arcDegrees * (1f - fillAmount);
            // With startAngle 90, arcDegrees 300 and fill 0.5, drawing runs from -60° down to
            // -210°, the second half of the full arc.
            float visibleStartAngle = startAngle - hiddenArcDegrees;
            Vector2 center = rect.center;
            Color32 fillColor = color;
            Color32 borderColor = fillColor;
            // Same hue with zero alpha, so the rims fade out rather than change color.
            borderColor.a = 0;

            for (int segmentIndex = 0; segmentIndex <= visibleSegments; segmentIndex++)
            {
                float t = (float)segmentIndex / visibleSegments;
                float angle = (visibleStartAngle - visibleArcDegrees * t) * Mathf.Deg2Rad;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                // Four vertices per step, outermost first, with alpha 0, full, full, 0 across the
                // band.
                vertexHelper.AddVert(center + direction * outerEdgeRadius, borderColor, Vector2.zero);
                vertexHelper.AddVert(center + direction * outerVisibleRadius, fillColor, Vector2.zero);
                vertexHelper.AddVert(center + direction * innerEdgeRadius, fillColor, Vector2.zero);
                vertexHelper.AddVert(center + direction * innerVisibleRadius, borderColor, Vector2.zero);

                if (segmentIndex == 0)
                    continue;

                int currentVertex = segmentIndex * 4;
                int previousVertex = currentVertex - 4;
                // Step i starts at vertex 4i; matching rings of the previous and current step are
                // joined into three quads: outer fade, solid band, inner fade.
                for (int edgeIndex = 0; edgeIndex < 3; edgeIndex++)
                {
                    vertexHelper.AddTriangle(previousVertex + edgeIndex, currentVertex + edgeIndex, previousVertex + edgeIndex + 1);
                    vertexHelper.AddTriangle(currentVertex + edgeIndex, currentVertex + edgeIndex + 1, previousVertex + edgeIndex + 1);
                }
            }
        }
    }
}
