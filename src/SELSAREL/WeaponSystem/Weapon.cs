using SELSAREL.ItemSystem;
using UnityEngine;

namespace SELSAREL.WeaponSystem
{
    /// <summary>
    /// A firearm: BulletsAmounts in the magazine, TotalBullets in reserve. Each shot creates a copy
    /// of BulletPrefab at the muzzle (Shoot_Position) or at the shooter, along the shooter's facing.
    /// </summary>
    [AddComponentMenu("JU TPS/Weapon System/Weapon")]
    public class Weapon : JUHoldableItem
    {
        [Header("Ammo")]
        public int BulletsAmounts = 30;
        public int BulletsPerMagazine = 30;
        public int TotalBullets = 90;
        public bool InfiniteAmmo;

        [Header("Shooting")]
        public GameObject BulletPrefab;
        public Transform Shoot_Position;
        public float Fire_Rate = 0.1f;

        private float nextShotTime;

        /// <summary>
        /// Fires one bullet owned by the shooter when the magazine holds one and Fire_Rate seconds
        /// have passed since the last shot. Returns whether it fired.
        /// </summary>
        public bool Shot()
        {
            if (BulletsAmounts <= 0 || BulletPrefab == null || Time.time < nextShotTime)
            {
                return false;
            }

            nextShotTime = Time.time + Fire_Rate;
            BulletsAmounts--;
            Transform shooter = TPSControllerUser != null ? TPSControllerUser.transform : Owner != null ? Owner.transform : transform;
            Vector3 position = Shoot_Position != null ? Shoot_Position.position : shooter.position;
            GameObject bullet = Instantiate(BulletPrefab, position, shooter.rotation);
            bullet.GetComponent<Bullet>().Owner = shooter.gameObject;
            return true;
        }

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
