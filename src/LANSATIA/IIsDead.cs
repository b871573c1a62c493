using UnityEngine.Events;

namespace LANSATIA
{
    /// <summary>
    /// Anything that can die: characters, targets, explosive objects.
    /// </summary>
    public interface IIsDead
    {
        bool IsDead { get; }
        event UnityAction OnDeath;
        void Kill();
    }
}
