/*
 * Keeps a set of enemy objects inactive until a collider tagged as the player enters this trigger.
 * It then activates them, points any zombie AI under them at the player, applies vision settings,
 * and re-seats their NavMeshAgents a frame later. Every step rebuilds the same target list from
 * the direct children of EnemiesRoot plus EnemiesToActivate, so it reflects the hierarchy at that
 * moment. Objects are switched on first, because zombie setup, logging and the agent refresh skip
 * anything not active in the hierarchy. HasActivated together with OneShot blocks repeat runs, and
 * the collider can be disabled afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LANSATIA.CharacterSystem.AI;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Utilities/One Shot Enemy Activation Trigger")]
    [RequireComponent(typeof(Collider))]
    public class JUOneShotActivationTrigger : MonoBehaviour
    {
        [Header("Trigger")]
        public string PlayerTag = "Player";
        public bool OneShot = true;
        public bool DisableColliderAfterActivation = true;

        [Header("Enemy Roots")]
        public bool ActivateChildrenOfRoot;
        public Transform EnemiesRoot;
        public List<GameObject> EnemiesToActivate = new List<GameObject>();
        public bool DeactivateEnemiesOnStart = true;

        [Header("NavMesh")]
        public bool RefreshNavMeshAgentsAfterActivation = true;

        [Header("Zombie AI Target")]
        public bool AssignPlayerAsZombieOverrideTarget = true;
        public bool ForceZombieAttackOnActivation = true;
        public bool ApplyZombieVisionSettings = true;
        public float ZombieViewDistance = 100f;
        [Range(1, 180)] public float ZombieViewAngle = 180f;
        [Min(0.1f)] public float ZombieViewRefreshRate = 0.1f;
        public string[] ZombieTargetTags = new string[] { "Player" };

        [Header("Events")]
        public UnityEvent OnActivated;

        /// <summary>
        /// Set on the first Activate call and never cleared here; with OneShot on it blocks every
        /// later activation, whether it comes from the trigger or from a direct call.
        /// </summary>
        public bool HasActivated { get; private set; }

        private Collider _triggerCollider;

        /// <summary>
        /// Editor reset hook: marks the collider required by RequireComponent as a trigger so that
        /// OnTriggerEnter fires for it.
        /// </summary>
        private void Reset()
        {
            _triggerCollider = GetComponent<Collider>();
            _triggerCollider.isTrigger = true;
        }

        private void Awake()
        {
            _triggerCollider = GetComponent<Collider>();
            if (_triggerCollider) _triggerCollider.isTrigger = true;

            // Runs when this component's object first becomes active, so the listed enemies start
            // hidden; SetEnemiesActive skips the trigger's own object.
            if (DeactivateEnemiesOnStart)
                SetEnemiesActive(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (OneShot && HasActivated) return;
            // Only colliders whose tag equals PlayerTag start activation; with OneShot off, each
            // such entry runs Activate again unless the collider was disabled after the first run.
            if (!other.CompareTag(PlayerTag)) return;

            Activate();
        }

        /// <summary>
        /// Can be called from events or code without a trigger entry; the same OneShot guard
        /// applies here.
        /// </summary>
        public void Activate()
        {
            if (OneShot && HasActivated) return;

            HasActivated = true;
            // Enabling comes first because the following steps ignore objects not active in the
            // hierarchy, so zombies would otherwise get no target and no vision settings.
            SetEnemiesActive(true);
            SetupActivatedZombies();
            LogActivatedAgentStates();
            // The refresh runs as a coroutine on this component, so it does not run if this object
            // is deactivated or destroyed before the next frame.
            if (RefreshNavMeshAgentsAfterActivation)
                StartCoroutine(RefreshAgentsNextFrame());

            // Disabling the collider stops later trigger entries even when OneShot is off, but
            // Activate can still be called directly.
            if (DisableColliderAfterActivation && _triggerCollider)
                _triggerCollider.enabled = false;

            OnActivated?.Invoke();
        }

        private void SetEnemiesActive(bool active)
        {
            List<GameObject> targets = GetTargetEnemyRoots();
            foreach (GameObject target in targets)
            {
                if (!target) continue;
                // Skipping this object keeps the trigger from switching itself off in Awake when
                // it sits under EnemiesRoot or appears in the list.
                if (target == gameObject) continue;

                target.SetActive(active);
            }
        }

        /// <summary>
        /// Builds the list fresh on each call. It takes the direct children of EnemiesRoot only
        /// when ActivateChildrenOfRoot is on, then adds list entries not already present and drops
        /// nulls. Example: root children A and B plus a list of [B, C, null] gives [A, B, C].
        /// </summary>
        private List<GameObject> GetTargetEnemyRoots()
        {
            List<GameObject> targets = new List<GameObject>();

            if (ActivateChildrenOfRoot && EnemiesRoot)
            {
                for (int i = 0; i < EnemiesRoot.childCount; i++)
                {
                    Transform child = EnemiesRoot.GetChild(i);
                    if (child) targets.Add(child.gameObject);
                }
            }

            foreach (GameObject enemy in EnemiesToActivate)
            {
                if (!enemy) continue;
                if (targets.Contains(enemy)) continue;

                targets.Add(enemy);
            }

            return targets;
        }

        /// <summary>
        /// Diagnostic output only: for each active target it logs the state of every enabled
        /// NavMeshAgent, or the NavMesh and zombie details when the target has none.
        /// </summary>
        private void LogActivatedAgentStates()
        {
            List<GameObject> targets = GetTargetEnemyRoots();
            foreach (GameObject target in targets)
            {
                if (!target || !target.activeInHierarchy) continue;

                UnityEngine.AI.NavMeshAgent[] agents = target.GetComponentsInChildren<UnityEngine.AI.NavMeshAgent>();
                bool hasEnabledAgent = false;

                foreach (UnityEngine.AI.NavMeshAgent agent in agents)
                {
                    if (!agent || !agent.enabled) continue;

                    hasEnabledAgent = true;
                    Debug.Log("OnNavMesh: " + agent.isOnNavMesh.ToString());
                    Debug.Log("Stopped: " + agent.isStopped.ToString());
                    Debug.Log("HasPath: " + agent.hasPath.ToString());
                    Debug.Log("Destination: " + agent.destination.ToString());
                    Debug.Log("Remaining: " + agent.remainingDistance.ToString());
                    Debug.Log("Velocity: " + agent.velocity.ToString());
                }

                if (!hasEnabledAgent)
                    LogActivatedEnemyWithoutAgent(target);
            }
        }

        private void LogActivatedEnemyWithoutAgent(GameObject enemy)
        {
            bool foundNavMesh = LANSATIA.AI.JU_Ai.ClosestToNavMesh(enemy.transform.position, out Vector3 navMeshPoint);

            Debug.Log("Enemy: " + enemy.name);
            Debug.Log("UsesNavMeshAgent: False");
            Debug.Log("Position: " + enemy.transform.position.ToString());
            Debug.Log("ClosestNavMeshFound: " + foundNavMesh.ToString());
            Debug.Log("ClosestNavMeshPoint: " + navMeshPoint.ToString());
            // A distance of -1 is logged when no NavMesh point was found.
            Debug.Log("DistanceToClosestNavMesh: " + (foundNavMesh ? Vector3.Distance(enemy.transform.position, navMeshPoint) : -1).ToString());

            JU_AI_Zombie[] zombies = enemy.GetComponentsInChildren<JU_AI_Zombie>();
            foreach (JU_AI_Zombie zombie in zombies)
            {
                if (!zombie) continue;

                Debug.Log("ZombieAI: " + zombie.name);
                Debug.Log("ZombieState: " + zombie.CurrentState.ToString());
                Debug.Log("ZombieOverrideTarget: " + (zombie.OverrideTarget ? zombie.OverrideTarget.name : "None"));
                Debug.Log("ZombieCurrentTarget: " + (zombie.CurrentTarget ? zombie.CurrentTarget.name : "None"));
                Debug.Log("ZombieViewDistance: " + zombie.FieldOfView.Distance.ToString());
                Debug.Log("ZombieViewAngle: " + zombie.FieldOfView.Angle.ToString());
            }
        }

        private void SetupActivatedZombies()
        {
            // Looked up once per activation; when no player is found, zombies get no override
            // target or forced attack but still receive the vision settings.
            Collider playerTarget = AssignPlayerAsZombieOverrideTarget
                ? FindPlayerCollider()
                : null;

            List<GameObject> targets = GetTargetEnemyRoots();
            foreach (GameObject target in targets)
            {
                if (!target || !target.activeInHierarchy) continue;

                // Passing true also finds zombie components on inactive children under an active
                // root.
                JU_AI_Zombie[] zombies = target.GetComponentsInChildren<JU_AI_Zombie>(true);
                foreach (JU_AI_Zombie zombie in zombies)
                {
                    if (!zombie) continue;

                    if (playerTarget)
                    {
                        zombie.OverrideTarget = playerTarget;

                        if (ForceZombieAttackOnActivation)
                            zombie.ForceAttackTarget(playerTarget, true);
                    }

                    if (ApplyZombieVisionSettings)
                    {
                        zombie.FieldOfView.Enabled = true;
                        zombie.FieldOfView.Distance = ZombieViewDistance;
                        zombie.FieldOfView.Angle = ZombieViewAngle;
                        zombie.FieldOfView.RefreshRate = ZombieViewRefreshRate;

                        // A null or empty tag array leaves each zombie's own target tags in place.
                        if (ZombieTargetTags != null && ZombieTargetTags.Length > 0)
                            zombie.FieldOfView.TargetTags = ZombieTargetTags;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first object found with PlayerTag: its own collider if present, otherwise a
        /// collider from its children, and null if no such object exists.
        /// </summary>
        private Collider FindPlayerCollider()
        {
            GameObject player = GameObject.FindGameObjectWithTag(PlayerTag);
            if (!player) return null;

            Collider playerCollider = player.GetComponent<Collider>();
            if (playerCollider) return playerCollider;

            return player.GetComponentInChildren<Collider>();
        }

        private IEnumerator RefreshAgentsNextFrame()
        {
            // Resumes on the next frame rather than during activation itself.
            yield return null;

            List<GameObject> targets = GetTargetEnemyRoots();
            foreach (GameObject target in targets)
            {
                if (!target || !target.activeInHierarchy) continue;

                UnityEngine.AI.NavMeshAgent[] agents = target.GetComponentsInChildren<UnityEngine.AI.NavMeshAgent>();
                foreach (UnityEngine.AI.NavMeshAgent agent in agents)
                {
                    // Skips disabled agents and agents not on the NavMesh; each remaining agent is
                    // warped to its current position and its path is cleared.
                    if (!agent || !agent.enabled || !agent.isOnNavMesh) continue;

                    agent.Warp(agent.transform.position);
                    agent.ResetPath();
                }
            }
        }
    }
}
