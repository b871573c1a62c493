using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Scene Management/Trigger Load Level")]
    //Script for teleporting the player you stepped on to a trigger of a certain level.
    public class SimpleLevelTransition : MonoBehaviour
    {
        /// <summary>
        /// The scene must be included in the build settings, or LoadScene fails.
        /// </summary>
        [SerializeField] string DesiredLevelName = "Hub";
        void OnTriggerEnter(Collider col)
        {
            // Loads in single mode, which unloads the current scene.
            if (col.tag == "Player") SceneManager.LoadScene(DesiredLevelName);
        }
    }

}
