using LANSATIA;
using SELSAREL.UI;
using UnityEngine;

namespace SELSAREL.WeaponSystem
{
    /// <summary>
    /// A shot fired by a weapon: flies forward, damages the first health it hits in the name of
    /// its owner, and disappears.
    /// </summary>
    [AddComponentMenu("JU TPS/Weapon System/Bullet")]
    public class Bullet : MonoBehaviour
    {
        /// <summary>
        /// The character that fired this bullet, reported by GetOwner().
        /// </summary>
        public GameObject Owner;
        public float Damage = 20f;
        public float Speed = 60f;
        public float LifeTime = 3f;

        private bool hasHit;

        public GameObject GetOwner()
        {
            return Owner;
        }

        private void Start()
        {
            Destroy(gameObject, LifeTime);
        }

        private void Update()
        {
            transform.position += transform.forward * Speed * Time.deltaTime;
        }

        private void OnTriggerEnter(Collider other)
        {
            Hit(other);
        }

        private void OnCollisionEnter(Collision collision)
        {
            Hit(collision.collider);
        }

        private void Hit(Collider other)
        {
            if (hasHit || other == null)
            {
                return;
            }

            // The shooter's own colliders never stop its bullets.
            if (Owner != null && other.transform.IsChildOf(Owner.transform))
            {
                return;
            }

            // Trigger volumes (pickups, interaction zones, ambush triggers) let it through unless
            // something on them takes damage.
            IHealth health = other.GetComponentInParent<IHealth>();
            if (other.isTrigger && health == null)
            {
                return;
            }

            hasHit = true;
            if (health != null)
            {
                health.DoDamage(new IHealth.DamageInfo
                {
                    // A gun damage reward buff on the shooter raises the damage.
                    Damage = Damage * JUStageMotionBuffRuntime.GetGunDamageMultiplier(Owner),
                    HitPosition = transform.position,
                    HitDirection = transform.forward,
                    HitOriginPosition = Owner != null ? Owner.transform.position : transform.position,
                    DamageOwner = Owner
                });
            }

            Destroy(gameObject);
        }
    }
}
