// Stand-in for UnityEngine.BoxCollider (Unity engine): an oriented box scaled by the transform.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 centerField;
        private Vector3 sizeField = new Vector3(1f, 1f, 1f);

        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }

        public Vector3 size { get => sizeField; set { sizeField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var half = new Vector3(System.MathF.Abs(sizeField.x * scale.x), System.MathF.Abs(sizeField.y * scale.y), System.MathF.Abs(sizeField.z * scale.z)) * 0.5f;
            return PhysicsShape.MakeBox(WorldPoint(centerField, position, rotation, scale), rotation, half);
        }
    }
}
