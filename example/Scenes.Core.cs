using SELSAREL.UI;
using SELSAREL.Utilities;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The utilities: a mover heading into a mesh that sheds its pieces, a timed
        /// object, a quit button host and the trigger that loads the Hub.</summary>
        static partial void AddCoreParts(GameObject player)
        {
            GameObject mover = CreateObject("Auto Mover", new Vector3(0f, 0f, -4f));
            mover.AddComponent<Rigidbody>().isKinematic = true;
            mover.AddComponent<JUAutoMove>().Movement = new Vector3(0f, 0f, 1f);

            GameObject debris = new GameObject("Debris");
            GameObject mesh = CreateObject("Mesh Collider Correct", new Vector3(0f, 0f, -1.5f));
            mesh.AddComponent<MeshColliderCorrect>().Mesh = debris;
            for (int i = 0; i < 3; i++) new GameObject("Piece " + i).transform.SetParent(mesh.transform);

            new GameObject("Auto Disable").AddComponent<AutoDisable>().SecondsToDisable = 2f;
            new GameObject("Quit Application").AddComponent<QuitApplication>();
            CreateObject("Level Transition", new Vector3(10f, 0f, 0f), 1f, true).AddComponent<SimpleLevelTransition>();
        }
    }
}
