// Stand-in for the Unity engine: renderer components (Renderer, MeshRenderer, MeshFilter, SkinnedMeshRenderer, LineRenderer) and Gizmos.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum LightProbeUsage
    {
        Off,
        BlendProbes,
        UseProxyVolume,
        CustomProvided
    }

    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes,
        BlendProbesAndSkybox,
        Simple
    }
}

namespace UnityEngine
{
    /// <summary>Holds the drawing state of an object; nothing is drawn.</summary>
    public partial class Renderer : Component
    {
        private Material[] materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0)
                {
                    materials = new Material[1];
                }
                materials[0] = value;
            }
        }

        /// <summary>Returns a copy of the array, like the engine does; assign to change it.</summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        /// <summary>World-space box around the local bounds, taken through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = GetLocalBounds();
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        /// <summary>Local-space box of what the renderer draws; a point at the pivot by default.</summary>
        internal virtual Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Unlike Unity, where reading mesh gives the object its own copy of the shared mesh, this
        /// stub returns sharedMesh itself, so a change made through mesh also changes every other
        /// filter that shares it.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds GetLocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                return filter.sharedMesh.bounds;
            }
            return base.GetLocalBounds();
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        private readonly List<float> blendShapeWeights = new List<float>();

        public Mesh sharedMesh { get; set; }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < blendShapeWeights.Count ? blendShapeWeights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0 || sharedMesh == null || index >= sharedMesh.blendShapeCount)
            {
                return;
            }
            while (blendShapeWeights.Count <= index)
            {
                blendShapeWeights.Add(0f);
            }
            blendShapeWeights[index] = value;
        }

        internal override Bounds GetLocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.GetLocalBounds();
        }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public partial class GameObject
    {
        /// <summary>
        /// A new object named after the shape, with a MeshFilter holding a mesh of the shape's size,
        /// a MeshRenderer with a default material, and for a sphere a SphereCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Plane:
                    size = new Vector3(10f, 0f, 10f);
                    break;
                case PrimitiveType.Quad:
                    size = new Vector3(1f, 1f, 0f);
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    size = new Vector3(1f, 2f, 1f);
                    break;
                default:
                    size = Vector3.one;
                    break;
            }
            Mesh mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            primitive.AddComponent<MeshFilter>().sharedMesh = mesh;
            primitive.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            // Unlike Unity, which gives every primitive except Plane and Quad a matching collider,
            // this stub adds a collider only to a sphere; a cube, capsule, cylinder, plane or quad
            // gets none.
            if (type == PrimitiveType.Sphere)
            {
                primitive.AddComponent<SphereCollider>();
            }
            return primitive;
        }
    }

    /// <summary>Editor drawing helpers; calls keep the colour and draw nothing.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
