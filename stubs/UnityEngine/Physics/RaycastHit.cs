// Stand-in for UnityEngine.RaycastHit (Unity engine): the answer of a ray or sphere cast.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        /// <summary>The collider hit; null when nothing was hit.</summary>
        public Collider collider { get; }

        /// <summary>The point on the collider's surface.</summary>
        public Vector3 point { get; set; }

        /// <summary>The surface normal at the point.</summary>
        public Vector3 normal { get; set; }

        /// <summary>How far the ray or sphere travelled.</summary>
        public float distance { get; set; }
    }
}
