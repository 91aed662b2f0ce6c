// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule along a local axis (0 = X, 1 = Y,
// 2 = Z); the radius scales with the larger of the two other axes, the height with its own axis.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        private Vector3 centerField;
        private float radiusField = 0.5f, heightField = 2f;
        private int directionField = 1;

        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }

        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        public float height { get => heightField; set { heightField = value; Changed(); } }

        public int direction { get => directionField; set { directionField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 s)
        {
            int d = directionField;
            Vector3 axis = d == 0 ? new Vector3(1, 0, 0) : d == 2 ? new Vector3(0, 0, 1) : new Vector3(0, 1, 0);
            float along = d == 0 ? s.x : d == 2 ? s.z : s.y;
            float across = d == 0 ? AbsMax(s.y, s.z) : d == 2 ? AbsMax(s.x, s.y) : AbsMax(s.x, s.z);
            return PhysicsShape.Capsule(WorldPoint(centerField, position, rotation, s), PhysicsShape.Rotate(rotation, axis),
                radiusField * across, heightField * System.MathF.Abs(along));
        }
    }
}
