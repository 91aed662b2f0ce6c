// Stand-in for UnityEngine.CharacterController and ControllerColliderHit (Unity engine): an upright
// capsule moved by Move, which slides it against static non-trigger colliders and raises
// OnControllerColliderHit on its object for each collider it ran into, before Move returns.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        private readonly List<Collider> nearColliders = new List<Collider>();
        private readonly List<PhysicsShape> nearShapes = new List<PhysicsShape>();
        private readonly List<ControllerColliderHit> hits = new List<ControllerColliderHit>();

        private float radiusField = 0.5f, heightField = 2f;

        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        public float height { get => heightField; set { heightField = value; Changed(); } }

        public float stepOffset { get; set; } = 0.3f;

        /// <summary>When false, other bodies get no contacts with this controller (its own Move still
        /// collides).</summary>
        public bool detectCollisions { get; set; } = true;

        /// <summary>When true, Move first pushes the controller out of static colliders it overlaps.</summary>
        public bool enableOverlapRecovery { get; set; } = true;

        /// <summary>The capsule stays upright whatever the rotation.</summary>
        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 s) =>
            PhysicsShape.Capsule(position, Vector3.up, radiusField * AbsMax(s.x, s.z), heightField * MathF.Abs(s.y));

        public void Move(Vector3 motion)
        {
            if (!IsLive) return;
            Transform t = transform;
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rotation = t.rotation;
            PhysicsShape start = BuildShape(pos, rotation, scale);
            float r = MathF.Max(start.R, 0.01f);
            PhysicsWorld.StaticsNear(this, start, motion, nearColliders, nearShapes);
            hits.Clear();
            Vector3 left = motion;
            if (enableOverlapRecovery) Resolve(ref pos, ref left, null, rotation, scale);
            // Small steps, so that no surface is passed through; each contact removes the part of the
            // remaining motion that goes into it, which makes the controller slide.
            int n = Math.Clamp((int)MathF.Ceiling(motion.magnitude / (r * 0.5f)), 1, 64);
            Vector3 direction = motion.normalized;
            for (int i = 0; i < n; i++)
            {
                Vector3 step = left / (n - i);
                pos += step;
                left -= step;
                Resolve(ref pos, ref left, direction, rotation, scale);
            }
            t.position = pos;
            for (int i = 0; i < hits.Count; i++)
                gameObject.SendMessage("OnControllerColliderHit", hits[i], SendMessageOptions.DontRequireReceiver);
        }

        private void Resolve(ref Vector3 pos, ref Vector3 left, Vector3? direction, Quaternion rotation, Vector3 scale)
        {
            // The deepest overlap is pushed out of first: the surface the step went into, before the
            // edge of a neighbouring surface level with it, which is then no longer touched.
            for (int pass = 0; pass < 8; pass++)
            {
                int deepest = -1;
                float depth = 0f;
                Vector3 deepestPoint = default, deepestNormal = default;
                for (int i = 0; i < nearShapes.Count; i++)
                {
                    float d = PhysicsShape.Distance(BuildShape(pos, rotation, scale), nearShapes[i], out _, out Vector3 point, out Vector3 normal);
                    if (d >= depth) continue;
                    deepest = i;
                    depth = d;
                    deepestPoint = point;
                    deepestNormal = normal;
                }
                if (deepest < 0) return;
                pos += deepestNormal * (PhysicsWorld.Skin - depth);
                float into = Vector3.Dot(left, deepestNormal);
                if (into < 0f) left -= deepestNormal * into;
                if (direction.HasValue) AddHit(nearColliders[deepest], deepestPoint, deepestNormal, direction.Value);
            }
        }

        private void AddHit(Collider other, Vector3 point, Vector3 normal, Vector3 direction)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                if (ReferenceEquals(hits[i].collider, other))
                {
                    hits[i] = new ControllerColliderHit(other, point, normal, direction);
                    return;
                }
            }
            hits.Add(new ControllerColliderHit(other, point, normal, direction));
        }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.moveDirection = moveDirection;
        }

        public Collider collider { get; }

        public Vector3 point { get; }

        public Vector3 normal { get; }

        /// <summary>The direction of the Move call that ran into the collider.</summary>
        public Vector3 moveDirection { get; }
    }
}
