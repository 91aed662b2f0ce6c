// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere scaled by the largest scale axis.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private Vector3 centerField;
        private float radiusField = 0.5f;

        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }

        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 c = WorldPoint(centerField, position, rotation, scale);
            return PhysicsShape.Capsule(c, c, radiusField * AbsMax(AbsMax(scale.x, scale.y), scale.z));
        }
    }
}
