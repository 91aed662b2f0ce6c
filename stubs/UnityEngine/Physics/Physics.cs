// Stand-in for UnityEngine.Physics (Unity engine): scene queries and the physics step over the
// stand-in's own colliders. Collisions are resolved by game code; this only finds and reports them.
namespace UnityEngine
{
    public static partial class Physics
    {
        public static bool autoSimulation = true;

        /// <summary>Steps the default physics scene (moves rigidbodies, reports contacts).</summary>
        public static void Simulate(float step)
        {
            PhysicsWorld.Step(step);
        }

        /// <summary>The two colliders no longer touch each other (no contacts, no controller hits).</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            PhysicsWorld.Ignore(collider1, collider2);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return PhysicsWorld.Cast(origin, 0f, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return PhysicsWorld.Cast(origin, radius, direction, maxDistance, layerMask, out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return PhysicsWorld.CastAll(origin, radius, direction, maxDistance, layerMask);
        }

        /// <summary>Colliders (triggers included) that overlap the sphere, up to results.Length.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            return PhysicsWorld.OverlapSphere(position, radius, results, layerMask);
        }
    }
}
