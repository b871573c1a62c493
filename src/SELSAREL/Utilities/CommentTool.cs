/*
 * Keeps a multi-line text note on a GameObject, edited in the Inspector.
 */
using UnityEngine;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Tools/Comment")]
    public class CommentTool : MonoBehaviour
    {
        [TextArea(3, 300)] public string Comment;
    }  
}
