// Stand-in for the Unity engine: Animator, Avatar and AnimationClip state (no poses are computed).
namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    /// <summary>Rig description of a model; the flags are set by whoever builds the model.</summary>
    public partial class Avatar : Object
    {
        public bool isValid { get; set; } = true;
        public bool isHuman { get; set; }
    }

    public partial class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;

        /// <summary>Returns the character to its default pose; there is no pose here, so nothing changes.</summary>
        public void Rebind()
        {
        }

        /// <summary>Steps the animator by hand; there is no state machine here, so nothing changes.</summary>
        public void Update(float deltaTime)
        {
        }
    }

    public partial class AnimationClip : Object
    {
        /// <summary>Duration in seconds; set by whoever makes the clip.</summary>
        public float length { get; set; }

        /// <summary>Poses the object as the clip does at the given time; a clip here has no curves, so nothing changes.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
