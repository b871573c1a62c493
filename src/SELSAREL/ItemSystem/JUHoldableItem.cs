using SELSAREL;
using UnityEngine;

namespace SELSAREL.ItemSystem
{
    /// <summary>
    /// An item held in one hand. Owner is the object that carries it.
    /// </summary>
    public class JUHoldableItem : JUItem
    {
        [Header("Holdable")]
        public bool IsLeftHandItem;
        public GameObject Owner;
        public JUCharacterController TPSControllerUser;
    }
}
