/*
 * Plays the combat loop of the sample scene through simulated input: mouse clicks to fire, keys to
 * move and roll, and a trigger that wakes the zombies. Each test calls Start, then moves time on
 * with Frames or Seconds and presses keys or mouse buttons through EngineHost. It then reads the
 * health components, the UMP's ammo, the hit marker and the zombie's state.
 */
using System.Collections.Generic;
using System.Linq;
using LANSATIA;
using LANSATIA.CharacterSystem.AI;
using SELSAREL;
using SELSAREL.FX;
using SELSAREL.InventorySystem;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The combat loop through the player's own buttons: fire, reload, zombie attacks, death.</summary>
    public class CombatTests : SceneTest
    {
        /// <summary>
        /// Looks up the UMP in the player's inventory on every read; First throws if the inventory
        /// holds no weapon named "UMP".
        /// </summary>
        static Weapon Ump => Player.GetComponent<JUInventory>().AllItems.OfType<Weapon>().First(w => w.ItemName == "UMP");

        /// <summary>Clicks the left mouse button, then waits past the fire rate.</summary>
        internal static void Fire()
        {
            Press(KeyCode.Mouse0);
            Frames(11);
        }

        [Fact]
        public void PlayerFiresAtThePracticeTargetOneBulletPerShotAtTheFireRate()
        {
            Start();
            var health = Find<JUShootingTargetHealth>().GetComponent<JUHealth>();
            Player.transform.position = new Vector3(4f, 0f, 0f);
            Fire();
            // One shot takes the target from full health to 80 and the hit marker shows "20", so
            // each bullet does 20 damage.
            Assert.Equal(80f, health.Health);
            Assert.Equal(29, Ump.BulletsAmounts);
            Assert.Equal("20", Find<HitMarkerEffect>().GetComponent<Text>().text);

            // Held down, it fires every 0.1 s.
            EngineHost.SetMouseButton(0, true);
            // Held for 0.25 s, the button fires three more bullets: the magazine goes from 29 to
            // 26 and health from 80 to 20 (80 − 3 × 20).
            Seconds(0.25f);
            EngineHost.SetMouseButton(0, false);
            Frames(12);
            Assert.Equal(26, Ump.BulletsAmounts);
            Assert.Equal(20f, health.Health);
        }

        [Fact]
        public void WokenZombiesInReachHurtThePlayerLessDuringARoll()
        {
            Start();
            var health = Player.GetComponent<JUHealth>();
            var character = Player.GetComponent<JUCharacterController>();
            var hits = new List<(float damage, bool rolling)>();
            // Each hit is recorded with its damage and whether the player was rolling at that
            // moment, so the roll can be matched to the reduced damage.
            health.OnDamaged += r => hits.Add((r.RealDamage, character.IsRolling));

            // Touching the one-shot trigger wakes the zombies; the player is then moved into their
            // reach.
            Player.transform.position = Find<JUOneShotActivationTrigger>().transform.position;
            Frames(2);
            Player.transform.position = new Vector3(-10f, 0f, 22.5f);
            Seconds(1.5f);
            Assert.True(health.Health < 100f);
            Assert.All(hits, h => Assert.Equal(10f, h.damage));

            // Rolls through a zombie just before its next attack.
            int count = hits.Count;
            while (hits.Count == count) Frames(1);
            Seconds(0.8f);
            Press(KeyCode.Space);
            Seconds(0.5f);
            // A hit taken mid-roll does 5 instead of 10, and every other hit stays at 10.
            Assert.Contains(hits, h => h.rolling && h.damage == 5f);
            Assert.All(hits, h => Assert.Equal(h.rolling ? 5f : 10f, h.damage));
        }

        [Fact]
        public void TheDeadNeitherMoveNorFireNorAttack()
        {
            Start();
            // Passing true includes inactive objects, so the zombie is found while it is still
            // asleep.
            var zombie = Object.FindObjectsOfType<JU_AI_Zombie>(true)[0];
            Find<JUOneShotActivationTrigger>().Activate();
            zombie.GetComponent<JUHealth>().Kill();
            Vector3 zombieAt = zombie.transform.position;

            Player.GetComponent<JUHealth>().Kill();
            EngineHost.SetKey(KeyCode.W, true);
            Seconds(0.5f);
            // The player started at the origin; while dead, holding W for half a second moves it
            // nowhere.
            Assert.Equal(Vector3.zero, Player.transform.position);
            Press(KeyCode.Space);
            Assert.False(Player.GetComponent<JUCharacterController>().IsRolling);
            Fire();
            // Firing while dead spends no ammo, so the magazine stays full at 30.
            Assert.Equal(30, Ump.BulletsAmounts);

            Assert.Equal(zombieAt, zombie.transform.position);
            Assert.Equal(JU_AI_Zombie.ZombieState.Idle, zombie.CurrentState);
        }
    }
}
