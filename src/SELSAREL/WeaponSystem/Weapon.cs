using SELSAREL.ItemSystem;
using UnityEngine;

namespace SELSAREL.WeaponSystem
{
    /// <summary>
    /// A firearm: BulletsAmounts in the magazine, TotalBullets in reserve.
    /// </summary>
    [AddComponentMenu("JU TPS/Weapon System/Weapon")]
    public class Weapon : JUHoldableItem
    {
        [Header("Ammo")]
        public int BulletsAmounts = 30;
        public int BulletsPerMagazine = 30;
        public int TotalBullets = 90;
        public bool InfiniteAmmo;

        /// <summary>
        /// Fills the magazine. Reserve bullets are spent unless the weapon has infinite ammo or the
        /// scene's ammo rule keeps the reserve.
        /// </summary>
        public void Reload()
        {
            int missing = BulletsPerMagazine - BulletsAmounts;
            if (missing <= 0)
            {
                return;
            }

            if (InfiniteAmmo || JUSceneAmmoRule.ShouldUseInfiniteReserveAmmo(this))
            {
                BulletsAmounts = BulletsPerMagazine;
                return;
            }

            int moved = Mathf.Min(missing, TotalBullets);
            BulletsAmounts += moved;
            TotalBullets -= moved;
        }
    }
}
