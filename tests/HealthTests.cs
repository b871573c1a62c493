/*
 * Checks how damage reaches health in a scene started by Start(): direct DoDamage calls,
 * stationary bullets, roll and buff reductions, regeneration, and the barrel and shooting target
 * that react to death. Each test advances time with Frames or Seconds, then checks health values,
 * event counts and the objects spawned or destroyed. Values such as 100 health for the player and
 * 30 for the barrel are read off the assertions, not set by the tests.
 */
using LANSATIA;
using SELSAREL;
using SELSAREL.DestructibleSystem;
using SELSAREL.FX;
using SELSAREL.UI;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class HealthTests : SceneTest
    {
        /// <summary>
        /// Builds a bullet with zero speed at the given point, so it overlaps whatever stands there
        /// and hits it on the next frame rather than flying. The owner is passed to the bullet, and
        /// the gun damage buff test relies on it to tell the player's shots from a stranger's.
        /// </summary>
        static GameObject Shoot(Vector3 at, float damage, GameObject owner)
        {
            var go = new GameObject("Bullet");
            go.transform.position = at;
            // A kinematic body is not moved by gravity or collisions, so the bullet stays where it
            // was placed.
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<SphereCollider>().radius = 0.1f;
            var bullet = go.AddComponent<Bullet>();
            bullet.Damage = damage;
            bullet.Speed = 0f;
            bullet.Owner = owner;
            return go;
        }

        [Fact]
        public void RollingPlayerTakesReducedDamage()
        {
            Start();
            var health = Player.GetComponent<JUHealth>();
            var roll = Player.GetComponent<JURollDamageReduction>();

            // While rolling, a 40 hit lands as 20, so the roll halves damage at its setting in
            // this scene.
            Press(KeyCode.Space);
            Assert.True(Player.GetComponent<JUCharacterController>().IsRolling);
            Assert.Equal(20f, health.DoDamage(40f).RealDamage);

            // One second later the roll has ended and the full 40 lands: 100 - 20 - 40 leaves 40
            // health.
            Seconds(1f);
            Assert.False(Player.GetComponent<JUCharacterController>().IsRolling);
            Assert.Equal(40f, health.DoDamage(40f).RealDamage);
            Assert.Equal(40f, health.Health);

            // The setter clamps to 0..100: 150 is stored as 100 and -5 as 0.
            roll.DamageReductionPercent = 150f;
            Assert.Equal(100f, roll.DamageReductionPercent);
            roll.DamageReductionPercent = -5f;
            Assert.Equal(0f, roll.DamageReductionPercent);
        }

        [Fact]
        public void RollDamageReductionWithoutHealthWarnsAndStaysOff()
        {
            Start();
            // The reduction looks for an IHealth when it is added, finds none on this bare object
            // and logs a warning.
            var go = new GameObject("No Health");
            go.AddComponent<JUCharacterController>();
            go.AddComponent<JURollDamageReduction>();
            Assert.Contains(EngineHost.Log, line => line.Contains("could not find an IHealth component"));

            // Health added later is not hooked until the reduction is enabled again.
            var health = go.AddComponent<JUHealth>();
            Assert.Equal(40f, health.DoDamage(40f).RealDamage);
        }

        [Fact]
        public void BulletsLowerTheBarrelAndTheKillingHitExplodesIt()
        {
            Start();
            var barrel = Find<JUShootExplosiveObject>();
            int exploded = 0, died = 0;
            // OnExplode is a UnityEvent and OnDeath a C# event; the counters show that each fires
            // once.
            barrel.OnExplode.AddListener(() => exploded++);
            barrel.OnDeath += () => died++;

            // The barrel starts at 30 in this scene, so one 20 hit leaves 10 and does not explode
            // it.
            Shoot(barrel.transform.position, 20f, Player);
            Frames(1);
            Assert.Equal(10f, barrel.Health);
            Assert.Equal(0, exploded);

            // The second 20 hit takes it below zero: it explodes and dies once, and only the
            // default explosion is spawned.
            Shoot(barrel.transform.position, 20f, Player);
            Frames(1);
            Assert.Equal(1, exploded);
            Assert.Equal(1, died);
            // Unity's overloaded equality reports a destroyed object as null.
            Assert.True(barrel == null);
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Explosion(Clone)");
        }

        [Fact]
        public void KillExplodesAnInvincibleBarrelWithTheOverridePrefab()
        {
            Start();
            var barrel = Find<JUShootExplosiveObject>();
            // While invincible, every hit lands as 0.
            barrel.IsInvencible = true;
            barrel.ExplosionPrefabOverride = EngineHost.CreatePrefab("Big Explosion");
            Assert.Equal(0f, barrel.DoDamage(100f).RealDamage);

            // Kill destroys the barrel even while it is invincible, and it spawns the override
            // prefab instead of the default explosion.
            barrel.Kill();
            Frames(1);
            Assert.True(barrel == null);
            Assert.NotNull(GameObject.Find("Big Explosion(Clone)"));
            Assert.Null(GameObject.Find("Explosion(Clone)"));
        }

        [Fact]
        public void HealthRunsHooksInOrderThenProtectionAndDiesOnce()
        {
            Start();
            var health = Player.GetComponent<JUHealth>();
            // With the roll reduction off, only the hooks and Protection shape the damage.
            Player.GetComponent<JURollDamageReduction>().enabled = false;
            // Hooks run in subscription order: (10 + 10) * 2 = 40, then Protection 5 is
            // subtracted, giving 35. Subscribed the other way round they would give 10 * 2 + 10 =
            // 30 before protection.
            health.SubscribeOnBeforeDamaged(info => { info.Damage += 10f; return info; });
            health.SubscribeOnBeforeDamaged(info => { info.Damage *= 2f; return info; });
            health.Protection = 5f;
            int damaged = 0, died = 0;
            health.OnDamaged += r => damaged++;
            health.OnDeath += () => died++;

            IHealth.DamageResultInfo hit = health.DoDamage(10f);
            // SuggestiveDamage keeps the amount passed in; RealDamage is what was taken from
            // health.
            Assert.Equal(10f, hit.SuggestiveDamage);
            Assert.Equal(35f, hit.RealDamage);

            health.IsInvencible = true;
            Assert.Equal(0f, health.DoDamage(10f).RealDamage);
            health.IsInvencible = false;

            // Health is 65 here, so 100 kills; a hit on a dead body reports no kill, and the Kill
            // after it does not raise OnDeath a second time.
            Assert.True(health.DoDamage(100f).WasKilled);
            Assert.False(health.DoDamage(100f).WasKilled);
            health.Kill();
            Assert.Equal(4, damaged);
            Assert.Equal(1, died);
            Assert.True(health.IsDead);

            // Healing a dead body has no effect; only ResetHealth revives it at full 100.
            health.AddHealth(new IHealth.AddedHealthInfo { HealthAdded = 50f });
            Assert.Equal(0f, health.Health);
            health.ResetHealth();
            Assert.False(health.IsDead);
            Assert.Equal(100f, health.Health);
        }

        [Fact]
        public void HealthRegeneratesAfterTheDelay()
        {
            Start();
            var health = Player.GetComponent<JUHealth>();
            // Regeneration waits Delay seconds after the hit, then adds Speed per second.
            health.HealthRegeneration = new JUHealth.HealthRegenerationSettings { Delay = 2f, Speed = 10f };
            health.DoDamage(50f);
            // At 1.9 s the delay of 2 s has not passed, so health stays at 50.
            Seconds(1.9f);
            Assert.Equal(50f, health.Health);
            // At 3.0 s about one second of regeneration at 10 per second has run, about 60; ten
            // seconds later it stops at the 100 maximum.
            Seconds(1.1f);
            Assert.InRange(health.Health, 59f, 61f);
            Seconds(10f);
            Assert.Equal(100f, health.Health);
        }

        [Fact]
        public void CharacterMovesOnInputOnlyWhileLocomotionIsAllowed()
        {
            Start();
            var character = Player.GetComponent<JUCharacterController>();
            // W stays held for the rest of the test; half a second moves the player about 1.5 m
            // along z.
            EngineHost.SetKey(KeyCode.W, true);
            Seconds(0.5f);
            float z = Player.transform.position.z;
            Assert.InRange(z, 1.4f, 1.6f);

            // With a zero duration and true, movement and rolling stay off until enableMove is
            // called.
            character.DisableLocomotion(0f, true);
            Seconds(0.5f);
            Assert.Equal(z, Player.transform.position.z);
            Press(KeyCode.Space);
            Assert.False(character.IsRolling);

            // W is still held, so movement resumes within a frame of enableMove.
            character.enableMove();
            Frames(1);
            Assert.True(Player.transform.position.z > z);

            var menu = new GameObject("Menu");
            // Any object registered as open blocks movement; it is closed again so the last step
            // can move.
            JUBlockingUIState.SetOpen(menu, true);
            z = Player.transform.position.z;
            Frames(2);
            Assert.Equal(z, Player.transform.position.z);
            JUBlockingUIState.SetOpen(menu, false);

            // A timed disable with false leaves DisableAllMove unset and gives movement back once
            // the second has passed.
            character.DisableLocomotion(1f, false);
            Assert.False(character.DisableAllMove);
            Seconds(1.1f);
            Assert.True(character.CanMove);
        }
        /// <summary>
        /// Finds the fill image by its child path under the target; if the bar was not built, Find
        /// returns null and GetComponent throws.
        /// </summary>
        static Image TargetFill(JUShootingTargetHealth target) =>
            target.transform.Find("Shooting Target HP Bar/Fill").GetComponent<Image>();

        [Fact]
        public void ShootingTargetBarFallsAndRefillsAfterTheRecoveryDelay()
        {
            Start();
            var target = Find<JUShootingTargetHealth>();
            var health = target.GetComponent<JUHealth>();
            // A 40 hit on a 100-health target leaves 60, and the bar fills to 60 / 100 = 0.6.
            Shoot(target.transform.position, 40f, Player);
            Frames(1);
            Assert.Equal(60f, health.Health);
            Assert.Equal(0.6f, TargetFill(target).fillAmount, 3);
            Assert.True(target != null);
            // The hit marker spawned by the hit is named after the damage dealt.
            Assert.Equal("Damage Number 40", Find<HitMarkerEffect>().name);

            // Recovery waits three seconds: at 2.9 s health is still 60, and by 3.1 s it is back
            // at 100 with a full bar.
            Seconds(2.9f);
            Assert.Equal(60f, health.Health);
            Seconds(0.2f);
            Assert.Equal(100f, health.Health);
            Assert.Equal(1f, TargetFill(target).fillAmount, 3);
        }

        [Fact]
        public void KilledShootingTargetBreaksAndRespawnsWithFullHealth()
        {
            Start();
            var target = Find<JUShootingTargetHealth>();
            var health = target.GetComponent<JUHealth>();
            // Moved one unit up so the respawn check proves it returns to its start at (4, 0, 4).
            target.transform.position += Vector3.up;
            // A killed target is hidden, with its renderer and collider off, and its pieces spawn;
            // the object itself is kept for the respawn.
            Assert.True(health.DoDamage(100f).WasKilled);
            Seconds(0.1f);
            Assert.NotNull(GameObject.Find("Target Pieces(Clone)"));
            Assert.False(target.GetComponent<Renderer>().enabled);
            Assert.False(target.GetComponent<Collider>().enabled);

            // Three seconds later the pieces are gone and the target is back at its start, alive,
            // at 100 health with a full bar.
            Seconds(3f);
            Assert.True(target != null);
            Assert.Null(GameObject.Find("Target Pieces(Clone)"));
            Assert.True(target.GetComponent<Renderer>().enabled);
            Assert.Equal(new Vector3(4f, 0f, 4f), target.transform.position);
            Assert.False(health.IsDead);
            Assert.Equal(100f, health.Health);
            Assert.Equal(1f, TargetFill(target).fillAmount, 3);
        }

        [Fact]
        public void KilledShootingTargetWithoutRespawnIsReplacedByItsPieces()
        {
            Start();
            var target = Find<JUShootingTargetHealth>();
            // Sets the private serialized field by name, as the Inspector would.
            Example.Inspector.Set(target, "respawnAfterDestruction", false);
            // Pieces drawn 1 up from their pivot are moved down onto the target's bounds.
            var destructible = target.GetComponent<DestructibleObject>();
            destructible.AlignFracturedObjectToOriginalBounds = true;
            var piece = new GameObject("Piece");
            piece.transform.SetParent(destructible.FracturedObject.transform, false);
            piece.transform.localPosition = Vector3.up;
            piece.AddComponent<MeshRenderer>();
            target.GetComponent<JUHealth>().Kill();
            Seconds(0.1f);
            // Without respawn the target object is destroyed instead of hidden.
            Assert.True(target == null);
            Assert.Equal(new Vector3(4f, -1f, 4f), GameObject.Find("Target Pieces(Clone)").transform.position);
        }

        [Fact]
        public void ShootingTargetStaysOffOutsideItsScene()
        {
            Start();
            // In the Hub the shooting target stays disabled and builds no HP bar.
            SceneManager.LoadScene("Hub");
            Frames(2);
            var target = Find<JUShootingTargetHealth>();
            Assert.False(target.enabled);
            Assert.Null(target.transform.Find("Shooting Target HP Bar"));
        }

        [Fact]
        public void DamageReductionBuffScalesIncomingDamage()
        {
            Start();
            var buffs = Find<JUStageMotionBuffRuntime>();
            var health = Player.GetComponent<JUHealth>();
            // A 40 damage reduction turns a 50 hit into 50 * 0.6 = 30.
            Assert.True(buffs.ApplyBuff(Player.GetComponent<JUCharacterController>(), JUStageMotionCountdownSettings.RewardBuffType.DamageReduction, 40f, 0.5f));
            Assert.Equal(30f, health.DoDamage(50f).RealDamage, 3);

            // Once the buff is cleared, the full 50 lands again.
            buffs.ClearActiveBuff();
            Assert.Equal(50f, health.DoDamage(50f).RealDamage);
        }

        [Fact]
        public void AutoRecoveryBuffHealsPerSecondUpToTheMaximum()
        {
            Start();
            var buffs = Find<JUStageMotionBuffRuntime>();
            var health = Player.GetComponent<JUHealth>();
            // 30 damage leaves 70; the buff adds 10 a second, giving 80 after one second and
            // stopping at the 100 maximum.
            health.DoDamage(30f);
            Assert.True(buffs.ApplyBuff(Player.GetComponent<JUCharacterController>(), JUStageMotionCountdownSettings.RewardBuffType.AutoRecovery, 10f, 0.5f));
            Seconds(1.01f);
            Assert.Equal(80f, health.Health);
            Seconds(5f);
            Assert.Equal(100f, health.Health);
        }

        [Fact]
        public void GunDamageBuffRaisesOnlyThePlayersBullets()
        {
            Start();
            var buffs = Find<JUStageMotionBuffRuntime>();
            var barrel = Find<JUShootExplosiveObject>();
            var stranger = new GameObject("Stranger");
            // A buff for a null controller is refused, and no buff becomes active.
            Assert.False(buffs.ApplyBuff(null, JUStageMotionCountdownSettings.RewardBuffType.GunDamageUp, 25f, 0.5f));
            Assert.False(buffs.HasActiveBuff);

            Assert.True(buffs.ApplyBuff(Player.GetComponent<JUCharacterController>(), JUStageMotionCountdownSettings.RewardBuffType.GunDamageUp, 25f, 0.5f));
            // The multiplier is 1 + 25 / 100 for the player only; other owners stay at 1.
            Assert.Equal(1.25f, JUStageMotionBuffRuntime.GetGunDamageMultiplier(Player));
            Assert.Equal(1f, JUStageMotionBuffRuntime.GetGunDamageMultiplier(stranger));

            // The player's 20 becomes 25, so the barrel at 30 drops to 5; the stranger's 4 is not
            // scaled and leaves 1.
            Shoot(barrel.transform.position, 20f, Player);
            Frames(1);
            Assert.Equal(5f, barrel.Health);
            Shoot(barrel.transform.position, 4f, stranger);
            Frames(1);
            Assert.Equal(1f, barrel.Health);
        }
    }
}
