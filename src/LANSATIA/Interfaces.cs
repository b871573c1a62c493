/*
 * Contracts exposing a parameterless UnityEvent property and an event passing one GameObject.
 */
using UnityEngine.Events;
using UnityEngine;

namespace LANSATIA
{
    public interface IOnResetHealth
    {
        UnityEvent OnResetHealth { get; }
    }
    public interface IOnSetTarget
    {
        event UnityAction<GameObject> OnSetTarget;
    }
}
