using UnityEngine;

namespace SELSAREL.ItemSystem
{
    /// <summary>
    /// An item held in one hand. Owner is the object that carries it, TPSControllerUser its
    /// character (the inventory fills both in).
    /// </summary>
    public class JUHoldableItem : JUItem
    {
        [Header("Holdable")]
        public bool IsLeftHandItem;
        public GameObject Owner;
        public JUCharacterController TPSControllerUser;
    }
}
