// Stand-in for UnityEngine.PhysicsScene and PhysicsSceneExtensions (Unity engine): there is one physics
// world for all scenes; stepping any physics scene steps it.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct PhysicsScene
    {
        public void Simulate(float step)
        {
            PhysicsWorld.Step(step);
        }
    }

    public static class PhysicsSceneExtensions
    {
        public static PhysicsScene GetPhysicsScene(this Scene scene) => default;
    }
}
