// Stand-in for the Unity engine: Rigidbody forces and collision detection mode (state only),
// Collider.ClosestPoint on the collider's bounds, UnityException.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public partial class Rigidbody
    {
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>An impulse (on a body of mass 1) or velocity change alters velocity at once; nothing moves the body.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }

            switch (mode)
            {
                case ForceMode.Impulse:
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }
    }

    public partial class Collider
    {
        /// <summary>The point of the collider's bounds nearest to the position.</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }
    }

    public class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
