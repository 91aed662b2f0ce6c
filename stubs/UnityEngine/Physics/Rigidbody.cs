// Stand-in for UnityEngine.Rigidbody (Unity engine): a body the physics step moves by its velocity and
// gravity within its constraints (no solver); its colliders are reported in collision contacts.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Rigidbody()
        {
            PhysicsWorld.Bodies.Add(this);
        }

        public Vector3 velocity { get; set; }

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public RigidbodyConstraints constraints { get; set; }
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotation = 112,
        FreezeAll = 126
    }
}
