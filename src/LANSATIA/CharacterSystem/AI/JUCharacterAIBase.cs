using SELSAREL;
using UnityEngine;

namespace LANSATIA.CharacterSystem.AI
{
    /// <summary>
    /// Base of the AI brains that drive a character. Nothing moves while MoveEnabled is off.
    /// </summary>
    public abstract class JUCharacterAIBase : MonoBehaviour
    {
        [Header("AI")]
        public bool MoveEnabled = true;
        public JUCharacterController Character;

        protected virtual void Awake()
        {
            if (Character == null)
            {
                Character = GetComponent<JUCharacterController>();
            }
        }
    }
}
