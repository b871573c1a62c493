using System;
using UnityEngine;

namespace LANSATIA.CharacterSystem.AI
{
    /// <summary>
    /// A zombie brain: it looks for targets with its field of view, walks to the target and attacks
    /// it in reach. OverrideTarget, when set, is the target whatever the view sees.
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
        public float MoveSpeed = 2f;
        public float AttackDistance = 1.2f;

        public Collider OverrideTarget;
        public Collider CurrentTarget { get; private set; }
        public ZombieState CurrentState { get; private set; }

        private float nextViewRefresh;

        /// <summary>
        /// Takes the target at once; with attackImmediately the zombie attacks without chasing
        /// first.
        /// </summary>
        public void ForceAttackTarget(Collider target, bool attackImmediately)
        {
            CurrentTarget = target;
            CurrentState = target == null ? ZombieState.Idle : attackImmediately ? ZombieState.Attacking : ZombieState.Chasing;
        }
    }
}
