using LANSATIA;
using SELSAREL;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HealthTests : SceneTest
    {
        static GameObject Shoot(Vector3 at, float damage, GameObject owner)
        {
            var go = new GameObject("Bullet");
            go.transform.position = at;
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

            Press(KeyCode.Space);
            Assert.True(Player.GetComponent<JUCharacterController>().IsRolling);
            Assert.Equal(20f, health.DoDamage(40f).RealDamage);

            Seconds(1f);
            Assert.False(Player.GetComponent<JUCharacterController>().IsRolling);
            Assert.Equal(40f, health.DoDamage(40f).RealDamage);
            Assert.Equal(40f, health.Health);

            roll.DamageReductionPercent = 150f;
            Assert.Equal(100f, roll.DamageReductionPercent);
            roll.DamageReductionPercent = -5f;
            Assert.Equal(0f, roll.DamageReductionPercent);
        }

        [Fact]
        public void RollDamageReductionWithoutHealthWarnsAndStaysOff()
        {
            Start();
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
            barrel.OnExplode.AddListener(() => exploded++);
            barrel.OnDeath += () => died++;

            Shoot(barrel.transform.position, 20f, Player);
            Frames(1);
            Assert.Equal(10f, barrel.Health);
            Assert.Equal(0, exploded);

            Shoot(barrel.transform.position, 20f, Player);
            Frames(1);
            Assert.Equal(1, exploded);
            Assert.Equal(1, died);
            Assert.True(barrel == null);
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Explosion(Clone)");
        }

        [Fact]
        public void KillExplodesAnInvincibleBarrelWithTheOverridePrefab()
        {
            Start();
            var barrel = Find<JUShootExplosiveObject>();
            barrel.IsInvencible = true;
            barrel.ExplosionPrefabOverride = EngineHost.CreatePrefab("Big Explosion");
            Assert.Equal(0f, barrel.DoDamage(100f).RealDamage);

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
            Player.GetComponent<JURollDamageReduction>().enabled = false;
            health.SubscribeOnBeforeDamaged(info => { info.Damage += 10f; return info; });
            health.SubscribeOnBeforeDamaged(info => { info.Damage *= 2f; return info; });
            health.Protection = 5f;
            int damaged = 0, died = 0;
            health.OnDamaged += r => damaged++;
            health.OnDeath += () => died++;

            IHealth.DamageResultInfo hit = health.DoDamage(10f);
            Assert.Equal(10f, hit.SuggestiveDamage);
            Assert.Equal(35f, hit.RealDamage);

            health.IsInvencible = true;
            Assert.Equal(0f, health.DoDamage(10f).RealDamage);
            health.IsInvencible = false;

            Assert.True(health.DoDamage(100f).WasKilled);
            Assert.False(health.DoDamage(100f).WasKilled);
            health.Kill();
            Assert.Equal(4, damaged);
            Assert.Equal(1, died);
            Assert.True(health.IsDead);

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
            health.HealthRegeneration = new JUHealth.HealthRegenerationSettings { Delay = 2f, Speed = 10f };
            health.DoDamage(50f);
            Seconds(1.9f);
            Assert.Equal(50f, health.Health);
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
            EngineHost.SetKey(KeyCode.W, true);
            Seconds(0.5f);
            float z = Player.transform.position.z;
            Assert.InRange(z, 1.4f, 1.6f);

            character.DisableLocomotion(0f, true);
            Seconds(0.5f);
            Assert.Equal(z, Player.transform.position.z);
            Press(KeyCode.Space);
            Assert.False(character.IsRolling);

            character.enableMove();
            Frames(1);
            Assert.True(Player.transform.position.z > z);

            character.DisableLocomotion(1f, false);
            Assert.False(character.DisableAllMove);
            Seconds(1.1f);
            Assert.True(character.CanMove);
        }
    }
}
