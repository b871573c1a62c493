using LANSATIA;
using SELSAREL;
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

        /// <summary>An explosive barrel whose grenade gives the explosion.</summary>
        static partial void AddHealthParts(GameObject player)
        {
            GameObject explosion = EngineHost.CreatePrefab("Explosion");

            GameObject barrel = CreateObject("Explosive Barrel", new Vector3(-4f, 0f, 4f));
            var granade = new GameObject("Barrel Granade");
            granade.transform.SetParent(barrel.transform, false);
            granade.AddComponent<Granade>().ExplosionPrefab = explosion;
            var explosive = barrel.AddComponent<JUShootExplosiveObject>();
            explosive.SetMaxHealth(30f);
            explosive.SetHealth(30f);
        }
    }
}
