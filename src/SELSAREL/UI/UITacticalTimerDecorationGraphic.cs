/*
 * Draws a timer's dial decoration as a UI mesh: a ring of rectangular ticks, with every few ticks
 * longer and wider, plus an optional triangle above the top. Property setters clamp values, skip
 * unchanged ones and call SetVerticesDirty, after which Unity's UI calls OnPopulateMesh to rebuild
 * all geometry from the fields and the rect size. Tick and marker colors come from their own
 * fields; the Graphic's color is not used.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.UI
{
    [AddComponentMenu("")]
    public sealed class UITacticalTimerDecorationGraphic : MaskableGraphic
    {
        /// <summary>
        /// Inspector ranges match the setter clamps, so values stay within the same bounds however
        /// they are set.
        /// </summary>
        [Range(12, 120)] [SerializeField] private int tickCount = 52;
        [Range(1, 20)] [SerializeField] private int majorTickInterval = 6;
        [Range(0.5f, 8f)] [SerializeField] private float tickWidth = 2.4f;
        [Range(1f, 24f)] [SerializeField] private float minorTickLength = 7f;
        [Range(1f, 32f)] [SerializeField] private float majorTickLength = 13f;
        [Range(-20f, 20f)] [SerializeField] private float radiusOffset = -2f;
        [SerializeField] private Color minorTickColor = new Color(0.20f, 0.85f, 1f, 0.85f);
        [SerializeField] private Color majorTickColor = new Color(0.90f, 0.98f, 1f, 1f);
        [Range(0f, 24f)] [SerializeField] private float topMarkerSize = 10f;
        [SerializeField] private Color topMarkerColor = new Color(0.20f, 0.95f, 1f, 1f);

        public int TickCount
        {
            get => tickCount;
            set
            {
                int clampedValue = Mathf.Clamp(value, 12, 120);
                // An equal value returns early so no mesh rebuild is queued.
                if (tickCount == clampedValue)
                    return;

                tickCount = clampedValue;
                SetVerticesDirty();
            }
        }

        public int MajorTickInterval
        {
            get => majorTickInterval;
            set
            {
                int clampedValue = Mathf.Clamp(value, 1, 20);
                if (majorTickInterval == clampedValue)
                    return;

                majorTickInterval = clampedValue;
                SetVerticesDirty();
            }
        }

        public float TickWidth
        {
            get => tickWidth;
            set
            {
                float clampedValue = Mathf.Clamp(value, 0.5f, 8f);
                if (Mathf.Approximately(tickWidth, clampedValue))
                    return;

                tickWidth = clampedValue;
                SetVerticesDirty();
            }
        }

        public float MinorTickLength
        {
            get => minorTickLength;
            set
            {
                float clampedValue = Mathf.Clamp(value, 1f, 24f);
                if (Mathf.Approximately(minorTickLength, clampedValue))
                    return;

                minorTickLength = clampedValue;
                SetVerticesDirty();
            }
        }

        public float MajorTickLength
        {
            get => majorTickLength;
            set
            {
                float clampedValue = Mathf.Clamp(value, 1f, 32f);
                if (Mathf.Approximately(majorTickLength, clampedValue))
                    return;

                majorTickLength = clampedValue;
                SetVerticesDirty();
            }
        }

        public float RadiusOffset
        {
            get => radiusOffset;
            set
            {
                float clampedValue = Mathf.Clamp(value, -20f, 20f);
                if (Mathf.Approximately(radiusOffset, clampedValue))
                    return;

                radiusOffset = clampedValue;
                SetVerticesDirty();
            }
        }

        public Color MinorTickColor
        {
            get => minorTickColor;
            set
            {
                // Colors are compared as a whole; any channel change triggers a rebuild.
                if (minorTickColor == value)
                    return;

                minorTickColor = value;
                SetVerticesDirty();
            }
        }

        public Color MajorTickColor
        {
            get => majorTickColor;
            set
            {
                if (majorTickColor == value)
                    return;

                majorTickColor = value;
                SetVerticesDirty();
            }
        }

        public float TopMarkerSize
        {
            get => topMarkerSize;
            set
            {
                float clampedValue = Mathf.Clamp(value, 0f, 24f);
                if (Mathf.Approximately(topMarkerSize, clampedValue))
                    return;

                topMarkerSize = clampedValue;
                SetVerticesDirty();
            }
        }

        public Color TopMarkerColor
        {
            get => topMarkerColor;
            set
            {
                if (topMarkerColor == value)
                    return;

                topMarkerColor = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();

            Rect rect = GetPixelAdjustedRect();
            Vector2 center = rect.center;
            // Ring radius is half the shorter rect side plus radiusOffset: a 200x120 rect with
            // offset -2 gives 58; zero or less draws nothing, marker included.
            float tickRadius = Mathf.Max(0f, Mathf.Min(rect.width, rect.height) * 0.5f + radiusOffset);
            if (tickRadius <= 0f)
                return;

            // Repeats the setter lower bounds here so serialized values below them cannot reach
            // the division and modulo below.
            int segments = Mathf.Max(12, tickCount);
            int majorInterval = Mathf.Max(1, majorTickInterval);

            for (int tickIndex = 0; tickIndex < segments; tickIndex++)
            {
                // Tick 0 is at the top (90°) and the index runs clockwise; with 52 ticks each step
                // is about 6.92°.
                float angle = (90f - tickIndex * (360f / segments)) * Mathf.Deg2Rad;
                Vector2 radial = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector2 tangent = new Vector2(-radial.y, radial.x);
                // With interval 6, ticks 0, 6, …, 48 are major; since 52 is not a multiple of 6,
                // the last gap before tick 0 is only four ticks.
                bool isMajorTick = tickIndex % majorInterval == 0;
                float length = isMajorTick ? majorTickLength : minorTickLength;
                // Major ticks are 30% wider: at tickWidth 2.4 they span 3.12 against 2.4 for minor
                // ones.
                float halfWidth = tickWidth * (isMajorTick ? 0.65f : 0.5f);
                // Each tick starts on the ring and extends inward by its length, stopping at the
                // center if longer than the radius.
                Vector2 innerPoint = center + radial * tickRadius;
                Vector2 outerPoint = center + radial * Mathf.Max(0f, tickRadius - length);
                Color32 tickColor = isMajorTick ? majorTickColor : minorTickColor;
                // Corners go around the quad in order, which the two-triangle split in AddQuad
                // relies on.
                AddQuad(vertexHelper,
                    innerPoint - tangent * halfWidth,
                    innerPoint + tangent * halfWidth,
                    outerPoint + tangent * halfWidth,
                    outerPoint - tangent * halfWidth,
                    tickColor);
            }

            // A size of 0 hides the marker but keeps the ticks.
            if (topMarkerSize <= 0f)
                return;

            // The marker sits 4 units above the ring's top with its wide side at the tip, so its
            // point faces the ring; it always points at the rect's top.
            Vector2 markerBase = center + Vector2.up * (tickRadius + 4f);
            Vector2 markerTip = markerBase + Vector2.up * topMarkerSize;
            // Indices continue after the tick vertices, so they start from the current count, not
            // 0.
            int startVertex = vertexHelper.currentVertCount;
            Color32 markerColor = topMarkerColor;
            vertexHelper.AddVert(markerBase, markerColor, Vector2.zero);
            // The tip is 1.5 times the marker size wide.
            vertexHelper.AddVert(markerTip + Vector2.left * (topMarkerSize * 0.75f), markerColor, Vector2.zero);
            vertexHelper.AddVert(markerTip + Vector2.right * (topMarkerSize * 0.75f), markerColor, Vector2.zero);
            vertexHelper.AddTriangle(startVertex, startVertex + 1, startVertex + 2);
        }

        /// <summary>
        /// Adds four vertices and fills them as triangles (a,b,c) and (a,c,d), so a to d must be
        /// given in order around the edge; a self-crossing order draws a bow-tie.
        /// </summary>
        private static void AddQuad(VertexHelper vertexHelper, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color32 color)
        {
            int startVertex = vertexHelper.currentVertCount;
            vertexHelper.AddVert(a, color, Vector2.zero);
            vertexHelper.AddVert(b, color, Vector2.zero);
            vertexHelper.AddVert(c, color, Vector2.zero);
            vertexHelper.AddVert(d, color, Vector2.zero);
            vertexHelper.AddTriangle(startVertex, startVertex + 1, startVertex + 2);
            vertexHelper.AddTriangle(startVertex, startVertex + 2, startVertex + 3);
        }
    }
}
