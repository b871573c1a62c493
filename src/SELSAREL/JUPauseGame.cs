using UnityEngine;

namespace SELSAREL
{
    /// <summary>
    /// Pauses and resumes the game on the pause key. Dialogs that must not be paused under turn
    /// <see cref="AllowSetPaused"/> off while they are open.
    /// </summary>
    [AddComponentMenu("JU TPS/Utilities/JU Pause Game")]
    public class JUPauseGame : MonoBehaviour
    {
        public static bool AllowSetPaused { get; set; } = true;

        [SerializeField] private KeyCode pauseKey = KeyCode.P;

        private bool paused;

        private void Update()
        {
            if (!AllowSetPaused || !Input.GetKeyDown(pauseKey))
            {
                return;
            }

            paused = !paused;
            Time.timeScale = paused ? 0f : 1f;
        }

        private void OnDisable()
        {
            if (paused)
            {
                paused = false;
                Time.timeScale = 1f;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetState()
        {
            AllowSetPaused = true;
        }
    }
}
