// Project class written from its callers: the character's foot placement, holding the costume footwear grounding.
using UnityEngine;

namespace SELSAREL
{
    [AddComponentMenu("JU TPS/Third Person System/Additionals/Foot Placement")]
    public class JUFootPlacement : MonoBehaviour
    {
        [Header("Costume Footwear Grounding")]
        public float SoleHeightOffset;
        public float BodyCompensation = 1f;
        public float TransitionSpeed = 12f;

        public void SetCostumeFootwearGrounding(float soleHeightOffset, float bodyCompensation, float transitionSpeed)
        {
            SoleHeightOffset = soleHeightOffset;
            BodyCompensation = bodyCompensation;
            TransitionSpeed = Mathf.Max(0f, transitionSpeed);
        }
    }
}
