/*
 * Freezes every active AI character while at least one pause request is open, and restores each
 * one once all requests have ended. BeginPause and EndPause are reference-counted. Only the first
 * BeginPause snapshots and disables the AIs, and only the matching last EndPause restores their
 * saved movement flag, animator speed and enabled state. The snapshot list is shared static state,
 * so the calls must be paired.
 */
using LANSATIA.CharacterSystem.AI;
using System.Collections.Generic;
using UnityEngine;

namespace SELSAREL.InteractionSystem
{
    public static class JUAIPauseScope
    {
        /// <summary>
        /// Number of open BeginPause calls. For example, Begin, Begin, End leaves 1, so the AIs
        /// stay frozen.
        /// </summary>
        private static int pauseRequests;
        private static readonly List<PausedAI> PausedAIs = new List<PausedAI>();

        private struct PausedAI
        {
            public JUCharacterAIBase AI;
            public bool MoveEnabled;
            public bool ComponentEnabled;
            public Animator Animator;
            public float AnimatorSpeed;
        }

        public static void BeginPause()
        {
            pauseRequests++;
            if (pauseRequests > 1) return;

            PausedAIs.Clear();
            // Inactive objects are found here, but the check below skips anything not active and
            // enabled, so AIs that were already off are neither recorded nor changed.
            JUCharacterAIBase[] ais = Object.FindObjectsOfType<JUCharacterAIBase>(true);
            for (int i = 0; i < ais.Length; i++)
            {
                JUCharacterAIBase ai = ais[i];
                if (ai == null || !ai.isActiveAndEnabled) continue;
                PausedAIs.Add(new PausedAI
                {
                    AI = ai,
                    MoveEnabled = ai.MoveEnabled,
                    ComponentEnabled = ai.enabled,
                    Animator = ai.Character != null ? ai.Character.anim : null,
                    AnimatorSpeed = ai.Character != null && ai.Character.anim != null ? ai.Character.anim.speed : 1f
                });

                StopAttackAndMovement(ai);
                ai.MoveEnabled = false;
                ai.enabled = false;
                Animator anim = ai.Character != null ? ai.Character.anim : null;
                if (anim != null) anim.speed = 0f;
            }
        }

        public static void EndPause()
        {
            // An unmatched EndPause is ignored, so the count never drops below zero.
            if (pauseRequests <= 0) return;
            pauseRequests--;
            if (pauseRequests > 0) return;

            for (int i = 0; i < PausedAIs.Count; i++)
            {
                PausedAI paused = PausedAIs[i];
                // An AI destroyed during the pause compares equal to null and is skipped.
                if (paused.AI == null) continue;
                paused.AI.MoveEnabled = paused.MoveEnabled;
                if (paused.Animator != null) paused.Animator.speed = paused.AnimatorSpeed;
                paused.AI.enabled = paused.ComponentEnabled;
            }
            PausedAIs.Clear();
        }

        /// <summary>
        /// Drops item use and firing modes and sends zero move input, so the character is stopped
        /// before its AI component is disabled.
        /// </summary>
        private static void StopAttackAndMovement(JUCharacterAIBase ai)
        {
            if (ai == null || ai.Character == null) return;
            JUCharacterController c = ai.Character;
            c.DefaultUseOfAllItems(false, false, false, false, false, false, false);
            c.FiringMode = false;
            c.FiringModeIK = false;
            c._Move(0f, 0f, false);
        }
    }
}
