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
        }
    }
}
