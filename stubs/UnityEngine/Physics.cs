// Stand-in for the Unity engine's physics: colliders as bounds, Rigidbody state, bounds-based
// OverlapSphere/Raycast queries, and trigger/collision messages when bounds meet in a frame.
// No forces or motion are simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public abstract partial class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// A collider type without an override gives a zero-size box at its position here, while
        /// Unity gives the world-space box of the actual shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Live => !m_Destroyed && m_Enabled && gameObject.activeInHierarchy;
    }

    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                return new Bounds(transform.position, Vector3.one * (2f * r));
            }
        }
    }

    public partial class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public partial class Collision
    {
        internal ContactPoint m_Contact;
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 relativeVelocity { get; internal set; }
        /// <summary>
        /// There is always one contact here, and GetContact ignores its index, while Unity reports
        /// the real number of contacts and throws on an index out of range.
        /// </summary>
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => m_Contact;
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
            => Object.FindObjectsOfType<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0
                                                               && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (!RayBox(origin, dir, c.bounds, out float distance) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { collider = c, distance = distance };
                found = true;
            }
            return found;
        }

        // Slab test; a ray that starts inside a box does not hit it, as with the engine's colliders.
        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float distance)
        {
            distance = 0f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, mn = { b.min.x, b.min.y, b.min.z }, mx = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dd[i]) < 1e-8f)
                {
                    if (oo[i] < mn[i] || oo[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - oo[i]) / dd[i], t2 = (mx[i] - oo[i]) / dd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            distance = tMin;
            return true;
        }

        /// <summary>
        /// This is empty here, while Unity pushes pending transform changes into the physics scene;
        /// these queries read the transforms directly.
        /// </summary>
        public static void SyncTransforms() { }

        /// <summary>
        /// Sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Exit for collider pairs whose bounds
        /// meet, where one of them has a Rigidbody (as the engine requires).
        /// </summary>
        internal static void Step()
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.Live).Select(c => (c, rb: c.attachedRigidbody, box: c.bounds)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    // The kinematic flag is not checked here, while Unity sends collision messages
                    // only when at least one Rigidbody in the pair is not kinematic.
                    if (a.rb == null && b.rb == null) continue;
                    if (a.rb != null && a.rb == b.rb) continue;
                    if (a.box.Intersects(b.box)) now.Add((a.c, b.c));
                }
            }
            foreach (var pair in now)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                bool entered = !s_Touching.Contains(pair);
                // A touching non-trigger pair gets no OnCollisionStay here, while Unity sends it
                // on each physics step for as long as the contact lasts.
                if (trigger) SendPair(pair, entered ? "OnTriggerEnter" : "OnTriggerStay", true);
                else if (entered) SendPair(pair, "OnCollisionEnter", false);
            }
            // A collider that was destroyed, disabled or deactivated while touching sends no exit.
            foreach (var pair in s_Touching.Where(p => !now.Contains(p) && p.Item1.Live && p.Item2.Live).ToList())
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                SendPair(pair, trigger ? "OnTriggerExit" : "OnCollisionExit", trigger);
            }
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }

        static void SendPair((Collider a, Collider b) pair, string message, bool trigger)
        {
            Send(pair.a, pair.b, message, trigger);
            if (pair.a != null && pair.b != null) Send(pair.b, pair.a, message, trigger);
        }

        static void Send(Collider self, Collider other, string message, bool trigger)
        {
            if (self == null || other == null) return;
            object arg = other;
            if (!trigger)
            {
                Vector3 point = other.bounds.ClosestPoint(self.bounds.center);
                Vector3 va = self.attachedRigidbody != null ? self.attachedRigidbody.velocity : Vector3.zero;
                Vector3 vb = other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero;
                arg = new Collision { collider = other, relativeVelocity = vb - va, m_Contact = new ContactPoint { point = point } };
            }
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                {
                    if (!mb.m_Destroyed && go.activeInHierarchy) EngineLoop.SendMessage(mb, message, arg);
                }
            }
        }

        internal static void Reset() => s_Touching.Clear();
    }
}
