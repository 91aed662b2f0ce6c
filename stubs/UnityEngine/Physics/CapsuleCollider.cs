// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule along the local Y axis; the
// radius scales with the larger of the X and Z scales, the height with the Y scale.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        private float radiusField = 0.5f, heightField = 2f;

        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        public float height { get => heightField; set { heightField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 s) =>
            PhysicsShape.Capsule(position, PhysicsShape.Rotate(rotation, new Vector3(0, 1, 0)), radiusField * AbsMax(s.x, s.z),
                heightField * System.MathF.Abs(s.y));
    }
}
