// Stand-in for the Unity engine: Transform and RectTransform hierarchy (positions, rotations,
// parenting, siblings, anchored UI rectangles).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal void CopyFrom(Transform other, bool links = true)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
            if (this is RectTransform rt && other is RectTransform from) rt.CopyLayout(from);
            if (links)
            {
                m_GameObject = other.m_GameObject;
                m_Parent = other.m_Parent;
                m_Children.AddRange(other.m_Children);
                foreach (Transform c in m_Children) c.m_Parent = this;
                if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(other)] = this;
            }
        }

        public Transform parent => m_Parent;
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            SetParentSilently(p, worldPositionStays);
            EngineLoop.HierarchyActiveChanged(gameObject, was);
        }

        internal void SetParentSilently(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("A transform can't be parented to itself or to one of its children."); return; }
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            SceneManagement.SceneData scene = root.gameObject.m_Scene;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            gameObject.m_Scene = p == null ? scene : null;
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>
        /// A root transform is left where it is in this stub. Unity moves a root object to the end
        /// of its scene's root order.
        /// </summary>
        public void SetAsLastSibling()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true;
            return false;
        }

        // ---- spatial ----
        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition;
            set => m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }
        /// <summary>
        /// This is read-only here, while Unity also lets eulerAngles be set.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>
        /// The scales are multiplied component by component, and rotations are ignored. Unity's
        /// lossyScale takes parent rotations into account, so the two differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent != null ? m_Parent.TransformPoint(local) : local;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo)
            => position += relativeTo == Space.World ? translation : TransformDirection(translation);
    }

    public partial class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        internal void CopyLayout(RectTransform from)
        {
            m_AnchorMin = from.m_AnchorMin; m_AnchorMax = from.m_AnchorMax; m_Pivot = from.m_Pivot;
            m_AnchoredPosition = from.m_AnchoredPosition; m_SizeDelta = from.m_SizeDelta;
        }

        Vector2 ParentSize()
        {
            if (parent is RectTransform p) return p.rect.size;
            return new Vector2(Screen.width, Screen.height);
        }

        Canvas RootCanvas => parent is RectTransform ? null : gameObject.GetComponent<Canvas>();

        public Rect rect
        {
            get
            {
                Canvas canvas = RootCanvas;
                // A root canvas always takes the screen size divided by its scale factor, whatever
                // its render mode. In Unity a world space canvas keeps the size set on its own
                // RectTransform.
                Vector2 size = canvas != null ? new Vector2(Screen.width, Screen.height) / Mathf.Max(canvas.scaleFactor, 1e-4f)
                    : ParentSize() * (m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // offsetMin is the lower-left corner relative to the lower-left anchor; offsetMax the upper-right.
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - m_SizeDelta * m_Pivot;
            set
            {
                Vector2 delta = value - offsetMin;
                m_SizeDelta -= delta;
                m_AnchoredPosition += delta * (Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);
            set
            {
                Vector2 delta = value - offsetMax;
                m_SizeDelta += delta;
                m_AnchoredPosition += delta * m_Pivot;
            }
        }

    }
}
