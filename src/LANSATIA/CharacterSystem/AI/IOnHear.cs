/*
 * Declares an event contract whose handlers receive a Vector3 position and a GameObject.
 */
using UnityEngine.Events;
using UnityEngine;

namespace LANSATIA.CharacterSystem.AI
{
    public interface IOnHear
    {
        event UnityAction<Vector3, GameObject> OnHear;
    }
}
