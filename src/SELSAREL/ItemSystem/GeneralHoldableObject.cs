using UnityEngine;

namespace SELSAREL.ItemSystem
{
    /// <summary>
    /// A holdable object with no behaviour of its own (a flashlight, a tool...).
    /// </summary>
    [AddComponentMenu("JU TPS/Item System/General Holdable Object")]
    public class GeneralHoldableObject : JUHoldableItem
    {
    }
}
