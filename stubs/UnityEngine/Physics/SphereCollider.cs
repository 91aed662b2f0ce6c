// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere scaled by the largest scale axis.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private float radiusField = 0.5f;

        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) =>
            PhysicsShape.Capsule(position, position, radiusField * AbsMax(AbsMax(scale.x, scale.y), scale.z));
    }
}
