using LANSATIA;
using SELSAREL.WeaponSystem;
using UnityEngine;

namespace SELSAREL.DestructibleSystem
{
    /// <summary>
    /// An object that a bullet breaks: it is replaced by its fractured copy.
    /// </summary>
    [AddComponentMenu("JU TPS/Destructible System/Destructible Object")]
    public class DestructibleObject : MonoBehaviour
    {
        public GameObject FracturedObject;
        public Vector3 PositionOffset;
        public bool AlignFracturedObjectToOriginalBounds;
        public AudioClip FractureSound;
        public float FractureSoundVolume = 1f;

        /// <summary>
        /// When set, a bullet breaks the object only once the health on it is dead.
        /// </summary>
        public bool RequireHealthDepletedForBulletImpact;

        /// <summary>
        /// While set, FractureThisObject does nothing.
        /// </summary>
        public bool FractureSuppressed;

        private void OnTriggerEnter(Collider other)
        {
            OnImpact(other.gameObject);
        }

        private void OnCollisionEnter(Collision collision)
        {
            OnImpact(collision.gameObject);
        }

        private void OnImpact(GameObject other)
        {
            // Physics messages reach disabled components too.
            if (!enabled || other == null || other.GetComponentInParent<Bullet>() == null)
            {
                return;
            }

            if (RequireHealthDepletedForBulletImpact)
            {
                IHealth health = GetComponent<IHealth>();
                if (health != null && !health.IsDead)
                {
                    return;
                }
            }

            FractureThisObject();
        }

        public void FractureThisObject()
        {
            if (FractureSuppressed)
            {
                return;
            }

            if (FracturedObject != null)
            {
                GameObject fractured = Instantiate(FracturedObject, transform.position + PositionOffset, transform.rotation);
                // Centres the pieces' visible bounds on the original's, for prefabs with another pivot.
                if (AlignFracturedObjectToOriginalBounds && TryGetRenderBounds(gameObject, out Bounds original) && TryGetRenderBounds(fractured, out Bounds pieces))
                {
                    fractured.transform.position += original.center - pieces.center;
                }
            }

            if (FractureSound != null)
            {
                AudioSource.PlayClipAtPoint(FractureSound, transform.position, FractureSoundVolume);
            }

            Destroy(gameObject);
        }

        /// <summary>The box around the enabled renderers of the object and its children.</summary>
        private static bool TryGetRenderBounds(GameObject target, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.enabled)
                {
                    continue;
                }

                if (found)
                {
                    bounds.Encapsulate(renderer.bounds);
                }
                else
                {
                    bounds = renderer.bounds;
                    found = true;
                }
            }

            return found;
        }
    }
}
