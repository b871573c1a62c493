/*
 * On any collision, moves every active descendant of this object, at any depth, directly under
 * Mesh, which flattens the hierarchy; later collisions repeat this only while children remain.
 */
using UnityEngine;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Utilities/Mesh Collider Correct")]
    public class MeshColliderCorrect : MonoBehaviour
    {
        public GameObject Mesh;
        Transform[] gameobjectschilds;

        void OnCollisionEnter(Collision col)
        {
            if (transform.childCount != 0)
            {
                gameobjectschilds = GetComponentsInChildren<Transform>();
                for (int i = 0; i < gameobjectschilds.Length; i++)
                {
                    if(gameobjectschilds[i] != transform) gameobjectschilds[i].transform.SetParent(Mesh.transform);
                }
            }        
        }
    }
}
