/*
 * Adds a menu-registered save/load component for GeneralHoldableObject, with all behaviour coming
 * from the generic JUSaveLoadItem base.
 */
using SELSAREL;
using SELSAREL.ActorSystem;
using SELSAREL.ItemSystem;
using SELSAREL.WeaponSystem;
using System;
using UnityEngine;

namespace LANSATIA.SaveLoad
{
    [AddComponentMenu("LANSATIA TPS/Save Load/LANSATIA Save Load Holdable Object")]
    public class JUSaveLoadGeneralItem : JUSaveLoadItem<GeneralHoldableObject> { }
}
