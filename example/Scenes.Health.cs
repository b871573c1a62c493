using LANSATIA;
using SELSAREL;
using SELSAREL.DestructibleSystem;
using SELSAREL.UI;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The player's health and character controller, with less damage while
        /// rolling.</summary>
        static partial void AddHealthToPlayer(GameObject player)
        {
            player.AddComponent<JUHealth>();
            player.AddComponent<JUCharacterController>();
            player.AddComponent<JURollDamageReduction>();
        }

        /// <summary>A practice target that breaks into pieces and comes back, an explosive barrel
        /// whose grenade gives the explosion, and the runtime of the stage reward buffs.</summary>
        static partial void AddHealthParts(GameObject player)
        {
            GameObject target = CreateObject("Shooting Target", new Vector3(4f, 0f, 4f));
            target.AddComponent<MeshRenderer>();
            target.AddComponent<JUHealth>();
            target.AddComponent<DestructibleObject>().FracturedObject = EngineHost.CreatePrefab("Target Pieces");
            Inspector.Set(target.AddComponent<JUShootingTargetHealth>(), "showDamageNumber", true);

            GameObject explosion = EngineHost.CreatePrefab("Explosion");

            GameObject barrel = CreateObject("Explosive Barrel", new Vector3(-4f, 0f, 4f));
            var granade = new GameObject("Barrel Granade");
            granade.transform.SetParent(barrel.transform, false);
            granade.AddComponent<Granade>().ExplosionPrefab = explosion;
            var explosive = barrel.AddComponent<JUShootExplosiveObject>();
            Inspector.Set(explosive, "_maxHealth", 30f);
            Inspector.Set(explosive, "_health", 30f);

            new GameObject("Stage Motion Buff Runtime").AddComponent<JUStageMotionBuffRuntime>();
        }
    }
}
