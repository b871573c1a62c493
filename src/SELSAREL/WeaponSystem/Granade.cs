using UnityEngine;

namespace SELSAREL.WeaponSystem
{
    /// <summary>
    /// A throwable explosive; explosive objects borrow its explosion prefab.
    /// </summary>
    [AddComponentMenu("JU TPS/Weapon System/Granade")]
    public class Granade : MonoBehaviour
    {
        public GameObject ExplosionPrefab;
    }
}
