// Stand-in for UnityEngine.MeshCollider (Unity engine): no meshes here; the collider is the box of its
// mesh's bounds, given by the scene builder as center and size in local space.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        private Vector3 centerField;
        private Vector3 sizeField = new Vector3(1f, 1f, 1f);

        /// <summary>Centre of the mesh bounds (local).</summary>
        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }

        /// <summary>Size of the mesh bounds (local).</summary>
        public Vector3 size { get => sizeField; set { sizeField = value; Changed(); } }

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) =>
            BoxCollider.Box(centerField, sizeField, position, rotation, scale);
    }
}
