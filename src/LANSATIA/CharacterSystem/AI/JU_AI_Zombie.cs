using System;
using UnityEngine;

namespace LANSATIA.CharacterSystem.AI
{
    /// <summary>
    /// A zombie brain: it looks for targets with its field of view, walks to the target and attacks
    /// it in reach, dealing AttackDamage every AttackInterval seconds. OverrideTarget, when set, is
    /// the target whatever the view sees. A dead zombie does nothing.
    /// </summary>
    [AddComponentMenu("LANSATIA TPS/AI/Zombie AI")]
    public class JU_AI_Zombie : JUCharacterAIBase
    {
        public enum ZombieState
        {
            Idle,
            Chasing,
            Attacking
        }

        [Serializable]
        public class FieldOfViewSettings
        {
            public bool Enabled = true;
            public float Distance = 15f;
            [Range(1, 180)] public float Angle = 60f;
            public float RefreshRate = 0.5f;
            public string[] TargetTags = new string[] { "Player" };
        }

        public FieldOfViewSettings FieldOfView = new FieldOfViewSettings();
        public float AttackDistance = 1.2f;
        public float AttackDamage = 10f;
        public float AttackInterval = 1f;

        public Collider OverrideTarget;
        public Collider CurrentTarget { get; private set; }
        public ZombieState CurrentState { get; private set; }

        private float nextViewRefresh;
        private float nextAttackTime;

        private void Update()
        {
            if (Character.CharacterHealth != null && Character.CharacterHealth.IsDead)
            {
                CurrentState = ZombieState.Idle;
                return;
            }

            if (OverrideTarget)
            {
                CurrentTarget = OverrideTarget;
            }
            else if (FieldOfView.Enabled && Time.time >= nextViewRefresh)
            {
                nextViewRefresh = Time.time + FieldOfView.RefreshRate;
                Collider seen = LookForTarget();
                if (seen)
                {
                    CurrentTarget = seen;
                }
            }

            if (!CurrentTarget || !CurrentTarget.gameObject.activeInHierarchy)
            {
                CurrentTarget = null;
                CurrentState = ZombieState.Idle;
                return;
            }

            Vector3 toTarget = CurrentTarget.transform.position - transform.position;
            toTarget.y = 0f;
            if (toTarget.magnitude <= AttackDistance)
            {
                CurrentState = ZombieState.Attacking;
                if (Time.time >= nextAttackTime)
                {
                    nextAttackTime = Time.time + AttackInterval;
                    Attack();
                }

                return;
            }

            CurrentState = ZombieState.Chasing;
            if (MoveEnabled)
            {
                Vector3 direction = toTarget.normalized;
                Character._Move(direction.x, direction.z, false);
            }
        }

        /// <summary>
        /// The nearest object with one of the target tags within Distance and within Angle degrees
        /// of the zombie's forward direction.
        /// </summary>
        private Collider LookForTarget()
        {
            Collider nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (string tag in FieldOfView.TargetTags)
            {
                foreach (GameObject candidate in GameObject.FindGameObjectsWithTag(tag))
                {
                    Collider candidateCollider = candidate.GetComponent<Collider>();
                    Vector3 toCandidate = candidate.transform.position - transform.position;
                    float distance = toCandidate.magnitude;
                    if (candidateCollider == null || distance > FieldOfView.Distance || distance >= nearestDistance)
                    {
                        continue;
                    }

                    if (distance > 0.001f && (float)Math.Acos(Mathf.Clamp(Vector3.Dot(transform.forward, toCandidate / distance), -1f, 1f)) * Mathf.Rad2Deg > FieldOfView.Angle)
                    {
                        continue;
                    }

                    nearest = candidateCollider;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }

        private void Attack()
        {
            IHealth health = CurrentTarget.GetComponentInParent<IHealth>();
            health?.DoDamage(new IHealth.DamageInfo
            {
                Damage = AttackDamage,
                HitPosition = CurrentTarget.transform.position,
                HitDirection = (CurrentTarget.transform.position - transform.position).normalized,
                HitOriginPosition = transform.position,
                DamageOwner = gameObject
            });
        }

        /// <summary>
        /// Takes the target at once, without waiting for the view; with attackImmediately the zombie
        /// is attacking at once. From the next Update on, a target out of reach is chased.
        /// </summary>
        public void ForceAttackTarget(Collider target, bool attackImmediately)
        {
            CurrentTarget = target;
            CurrentState = target == null ? ZombieState.Idle : attackImmediately ? ZombieState.Attacking : ZombieState.Chasing;
        }
    }
}
