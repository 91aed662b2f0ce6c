// Stand-in for UnityEngine.Collider (Unity engine): the base of the stand-in's colliders. Each one
// registers itself with the physics world on creation and answers from its world-space shape.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        protected Collider()
        {
            PhysicsWorld.Colliders.Add(this);
        }

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or its nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsShape s = WorldShape();
                return new Bounds((s.Min + s.Max) * 0.5f, s.Max - s.Min);
            }
        }

        /// <summary>The nearest point on the collider to position; position itself when it is inside.</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return WorldShape().PointDistance(position, out Vector3 surface, out _) <= 0f ? position : surface;
        }

        /// <summary>Casts a ray against this collider only; a ray starting inside it hits nothing.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = ray.direction.normalized;
            if (!IsLive || dir.sqrMagnitude == 0f) return false;
            if (WorldShape().Cast(ray.origin, dir, 0f, maxDistance, out float t, out Vector3 point, out Vector3 normal) != 1)
                return false;
            hitInfo = new RaycastHit(this, point, normal, t);
            return true;
        }

        internal bool IsLive => this != null && enabled && gameObject.activeInHierarchy;

        private PhysicsShape shape;
        private Vector3 shapePosition, shapeScale;
        private Quaternion shapeRotation;
        private bool shapeValid;

        /// <summary>Called by the size setters: the cached world shape is rebuilt on next use.</summary>
        protected void Changed() => shapeValid = false;

        /// <summary>The shape in world space, rebuilt only when the transform or the size changed.</summary>
        internal PhysicsShape WorldShape()
        {
            Transform t = transform;
            Vector3 p = t.position, s = t.lossyScale;
            Quaternion r = t.rotation;
            if (!shapeValid || p.x != shapePosition.x || p.y != shapePosition.y || p.z != shapePosition.z ||
                s.x != shapeScale.x || s.y != shapeScale.y || s.z != shapeScale.z || r.x != shapeRotation.x ||
                r.y != shapeRotation.y || r.z != shapeRotation.z || r.w != shapeRotation.w)
            {
                shape = BuildShape(p, r, s);
                shapePosition = p;
                shapeScale = s;
                shapeRotation = r;
                shapeValid = true;
            }
            return shape;
        }

        internal abstract PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale);

        /// <summary>A local point of a collider placed at position/rotation/scale, in world space.</summary>
        internal static Vector3 WorldPoint(Vector3 local, Vector3 position, Quaternion rotation, Vector3 scale) =>
            position + PhysicsShape.Rotate(rotation, new Vector3(local.x * scale.x, local.y * scale.y, local.z * scale.z));

        internal static float AbsMax(float a, float b) => System.MathF.Max(System.MathF.Abs(a), System.MathF.Abs(b));
    }
}
