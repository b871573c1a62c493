/*
 * Registers the most recently awakened copy as a scene-wide rule that callers query, per weapon,
 * for whether it gets infinite reserve ammo.
 */
using UnityEngine;

namespace SELSAREL.WeaponSystem
{
    [AddComponentMenu("JU TPS/Weapon System/Scene Ammo Rule")]
    public class JUSceneAmmoRule : MonoBehaviour
    {
        public static JUSceneAmmoRule Instance { get; private set; }

        [Tooltip("If enabled, reloading player weapons will not consume Total Bullets in this scene.")]
        [Header("Reserve Ammo")]
        public bool InfinitePlayerReserveAmmo = false;

        [Tooltip("When enabled, only weapons owned by objects tagged Player use this rule.")]
        public bool AffectPlayerOnly = true;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clears only if still registered, so destroying a replaced copy doesn't unset a newer
            // one.
            if (Instance == this)
                Instance = null;
        }

        public static bool ShouldUseInfiniteReserveAmmo(Weapon weapon)
        {
            // With no rule present, the flag off, or a null weapon, the answer is false.
            if (Instance == null || !Instance.InfinitePlayerReserveAmmo || weapon == null)
                return false;

            if (!Instance.AffectPlayerOnly)
                return true;

            // The controller user's tag decides whenever one is set; Owner is consulted only
            // without it.
            if (weapon.TPSControllerUser != null)
                return weapon.TPSControllerUser.CompareTag("Player");

            return weapon.Owner != null && weapon.Owner.CompareTag("Player");
        }
    }
}
