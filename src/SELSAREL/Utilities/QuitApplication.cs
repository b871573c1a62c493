/*
 * Quits the application on Awake when QuitOnAwake is set, or whenever _QuitApp is called.
 */
using UnityEngine;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Scene Management/Quit Game")]
    public class QuitApplication : MonoBehaviour
    {
        public bool QuitOnAwake;

        void Awake()
        {
            if (QuitOnAwake) Application.Quit();
        }

        public void _QuitApp()
        {
            Application.Quit();
        }
    }
}
