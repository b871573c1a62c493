/*
 * Deactivates its GameObject SecondsToDisable seconds after Start.
 */
using UnityEngine;

namespace SELSAREL.UI
{
    [AddComponentMenu("JU TPS/Utilities/Auto Disable")]
    public class AutoDisable : MonoBehaviour
    {
        public float SecondsToDisable;

        void Start()
        {
            // Invoke finds Disable by its name, so renaming that method silently stops the timer.
            Invoke("Disable", SecondsToDisable);
        }

        void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
