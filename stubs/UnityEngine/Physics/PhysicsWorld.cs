// Stand-in for Unity's physics world (Unity engine): the registry of live colliders and bodies, the
// step (bodies moved by velocity and gravity, landing on static colliders; then contacts found between
// overlapping shapes and reported as OnTrigger*/OnCollision* messages) and the scene queries.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        /// <summary>Unity's default contact offset: shapes this close are in contact.</summary>
        public const float ContactOffset = 0.01f;
        /// <summary>Gap left between a pushed-out shape and the surface it was pushed out of.</summary>
        public const float Skin = 0.001f;
        public static Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        public static readonly List<Collider> Colliders = new List<Collider>();
        public static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private static readonly HashSet<Pair> ignored = new HashSet<Pair>();
        private static Dictionary<Pair, bool> contacts = new Dictionary<Pair, bool>();
        private static Dictionary<Pair, bool> nextContacts = new Dictionary<Pair, bool>();
        private static readonly List<Entry> entries = new List<Entry>();
        private static readonly List<Report> reports = new List<Report>();
        private static readonly List<Collider> ownColliders = new List<Collider>();
        private static readonly List<Collider> staticColliders = new List<Collider>();
        private static readonly List<PhysicsShape> staticShapes = new List<PhysicsShape>();

        private struct Pair : IEquatable<Pair>
        {
            public readonly Collider A, B;
            public Pair(Collider a, Collider b) { A = a; B = b; }
            public bool Equals(Pair o) => ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B) || ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A);
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }

        private struct Entry
        {
            public Collider Collider;
            public PhysicsShape Shape;
            public Rigidbody Body;
            public bool Controller, Triggers, Collides;
        }

        private enum Phase { Enter, Stay, Exit }

        private struct Report
        {
            public Collider A, B;
            public bool Trigger;
            public Phase Phase;
            public Vector3 Point, Normal; // normal from B toward A
        }

        public static void Ignore(Collider a, Collider b) => ignored.Add(new Pair(a, b));

        private static bool IsIgnored(Collider a, Collider b) => ignored.Count > 0 && ignored.Contains(new Pair(a, b));

        private static bool InMask(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        private static void Prune()
        {
            if (Colliders.RemoveAll(c => c == null) > 0) ignored.RemoveWhere(p => p.A == null || p.B == null);
            Bodies.RemoveAll(b => b == null);
        }

        /// <summary>Static (no Rigidbody) non-trigger colliders a controller moving from shape by motion
        /// may touch, with their shapes.</summary>
        public static void StaticsNear(CharacterController cc, in PhysicsShape shape, Vector3 motion,
            List<Collider> found, List<PhysicsShape> shapes)
        {
            found.Clear();
            shapes.Clear();
            PhysicsShape swept = PhysicsShape.Capsule(shape.Centre, shape.Centre + motion, 0f);
            swept.Min += shape.Min - shape.Centre;
            swept.Max += shape.Max - shape.Centre;
            for (int i = 0; i < Colliders.Count; i++)
            {
                Collider c = Colliders[i];
                if (ReferenceEquals(c, cc) || !IsSolid(c) || ReferenceEquals(c.gameObject, cc.gameObject)) continue;
                PhysicsShape s = c.WorldShape();
                if (!s.Touches(swept, shape.R + ContactOffset) || c.attachedRigidbody != null || IsIgnored(c, cc)) continue;
                found.Add(c);
                shapes.Add(s);
            }
        }

        private static bool IsSolid(Collider c) => c.IsLive && !c.isTrigger && !(c is CharacterController);

        // ---- the step ----

        public static void Step(float dt)
        {
            Prune();
            MoveBodies(dt);
            FindContacts();
            Dispatch();
        }

        private static Vector3 Freeze(Vector3 v, RigidbodyConstraints c) => new Vector3(
            (c & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
            (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
            (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);

        /// <summary>Non-kinematic bodies move by velocity and gravity in small steps; a body whose colliders
        /// run into a static collider is pushed out and loses the velocity going into it.</summary>
        private static void MoveBodies(float dt)
        {
            bool gathered = false;
            for (int b = 0; b < Bodies.Count; b++)
            {
                Rigidbody body = Bodies[b];
                if (body.isKinematic || !body.gameObject.activeInHierarchy) continue;
                Vector3 v = body.velocity;
                if (body.useGravity) v += Gravity * dt;
                v = Freeze(v, body.constraints);
                if (v.sqrMagnitude == 0f)
                {
                    body.velocity = v;
                    continue;
                }
                // Bodies are pushed out of static colliders only, meaning those with no Rigidbody.
                // A moving body passes through other bodies, kinematic ones included, and such a
                // pair only shows up as a contact in FindContacts. Unity's solver instead keeps
                // rigidbodies apart from each other and from kinematic colliders.
                if (!gathered) GatherStatics();
                gathered = true;
                ownColliders.Clear();
                for (int i = 0; i < Colliders.Count; i++)
                    if (IsSolid(Colliders[i]) && Colliders[i].attachedRigidbody == body) ownColliders.Add(Colliders[i]);
                Transform t = body.transform;
                Vector3 pos = t.position;
                int n = Math.Clamp((int)MathF.Ceiling(v.magnitude * dt / 0.05f), 1, 200);
                for (int k = 0; k < n; k++)
                {
                    pos += v * (dt / n);
                    t.position = pos;
                    for (int pass = 0; pass < 4; pass++)
                    {
                        bool pushed = false;
                        for (int i = 0; i < ownColliders.Count; i++)
                        {
                            PhysicsShape s = ownColliders[i].WorldShape();
                            for (int j = 0; j < staticShapes.Count; j++)
                            {
                                if (!s.Touches(staticShapes[j], 0f) || IsIgnored(ownColliders[i], staticColliders[j])) continue;
                                float d = PhysicsShape.Distance(s, staticShapes[j], out _, out _, out Vector3 normal);
                                if (d >= 0f) continue;
                                Vector3 push = Freeze(normal * (Skin - d), body.constraints);
                                if (push.sqrMagnitude == 0f) continue;
                                pos += push;
                                t.position = pos;
                                s = ownColliders[i].WorldShape();
                                pushed = true;
                                float into = Vector3.Dot(v, normal);
                                if (into < 0f) v = Freeze(v - normal * into, body.constraints);
                            }
                        }
                        if (!pushed) break;
                    }
                }
                body.velocity = v;
            }
        }

        private static void GatherStatics()
        {
            staticColliders.Clear();
            staticShapes.Clear();
            for (int i = 0; i < Colliders.Count; i++)
            {
                Collider c = Colliders[i];
                if (!IsSolid(c) || c.attachedRigidbody != null) continue;
                staticColliders.Add(c);
                staticShapes.Add(c.WorldShape());
            }
        }

        private static void FindContacts()
        {
            entries.Clear();
            for (int i = 0; i < Colliders.Count; i++)
            {
                Collider c = Colliders[i];
                if (!c.IsLive) continue;
                var cc = c as CharacterController;
                entries.Add(new Entry
                {
                    Collider = c, Shape = c.WorldShape(), Body = c.attachedRigidbody, Controller = cc != null,
                    Triggers = cc == null || cc.detectCollisions, Collides = cc == null && !c.isTrigger
                });
            }
            reports.Clear();
            nextContacts.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (!a.Shape.Touches(b.Shape, ContactOffset) || SameBody(a, b)) continue;
                    bool trigger = a.Collider.isTrigger || b.Collider.isTrigger;
                    if (trigger)
                    {
                        if (!a.Triggers || !b.Triggers || a.Body == null && b.Body == null && !a.Controller && !b.Controller) continue;
                    }
                    else if (!a.Collides || !b.Collides || a.Body == null && b.Body == null) continue;
                    if (IsIgnored(a.Collider, b.Collider)) continue;
                    float d = PhysicsShape.Distance(a.Shape, b.Shape, out Vector3 pa, out Vector3 pb, out Vector3 normal);
                    if (d > (trigger ? 0f : ContactOffset)) continue;
                    var pair = new Pair(a.Collider, b.Collider);
                    nextContacts[pair] = trigger;
                    reports.Add(new Report
                    {
                        A = a.Collider, B = b.Collider, Trigger = trigger, Phase = contacts.ContainsKey(pair) ? Phase.Stay : Phase.Enter,
                        Point = (pa + pb) * 0.5f, Normal = normal
                    });
                }
            }
            // Pairs that came apart while both colliders stay live end with Exit; a destroyed, disabled or
            // deactivated collider just drops its pairs.
            foreach (var kv in contacts)
            {
                if (nextContacts.ContainsKey(kv.Key) || !kv.Key.A.IsLive || !kv.Key.B.IsLive) continue;
                reports.Add(new Report { A = kv.Key.A, B = kv.Key.B, Trigger = kv.Value, Phase = Phase.Exit, Normal = Vector3.up });
            }
            (contacts, nextContacts) = (nextContacts, contacts);
        }

        private static bool SameBody(in Entry a, in Entry b) =>
            a.Body != null ? ReferenceEquals(a.Body, b.Body) : b.Body == null && ReferenceEquals(a.Collider.gameObject, b.Collider.gameObject);

        private static readonly string[] triggerMessages = { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" };
        private static readonly string[] collisionMessages = { "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit" };

        /// <summary>Messages go out after all contacts are found; a report whose collider was destroyed,
        /// disabled or deactivated by an earlier callback is dropped.</summary>
        private static void Dispatch()
        {
            for (int i = 0; i < reports.Count; i++)
            {
                Report r = reports[i];
                if (!r.A.IsLive || !r.B.IsLive) continue;
                Send(r.A, r.B, r, r.Normal);
                if (r.A.IsLive && r.B.IsLive) Send(r.B, r.A, r, r.Normal * -1f);
            }
            reports.Clear();
        }

        /// <summary>Triggers go to the collider's object and to its Rigidbody's object; collisions to the
        /// Rigidbody's object, or the collider's object when it has none.</summary>
        private static void Send(Collider self, Collider other, in Report r, Vector3 normal)
        {
            Rigidbody body = self.attachedRigidbody;
            if (r.Trigger)
            {
                string message = triggerMessages[(int)r.Phase];
                self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                if (body != null && !ReferenceEquals(body.gameObject, self.gameObject))
                    body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                GameObject target = body != null ? body.gameObject : self.gameObject;
                target.SendMessage(collisionMessages[(int)r.Phase], new Collision(other, r.Point, normal), SendMessageOptions.DontRequireReceiver);
            }
        }

        // ---- queries ----

        /// <summary>The nearest hit of a ray (radius 0) or sphere along direction; colliders that already
        /// overlap the start are not hit.</summary>
        public static bool Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            bool found = false;
            foreach ((Collider c, PhysicsShape s) in Near(Sweep(origin, radius, dir, maxDistance), layerMask))
            {
                if (s.Cast(origin, dir, radius, found ? hit.distance : maxDistance, out float t, out Vector3 p, out Vector3 n) != 1)
                    continue;
                if (found && t >= hit.distance) continue;
                hit = new RaycastHit(c, p, n, t);
                found = true;
            }
            return found;
        }

        /// <summary>Every collider a sphere meets along direction; one it overlaps at the start is hit at
        /// distance 0 with point zero and the normal against the sweep.</summary>
        public static RaycastHit[] CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach ((Collider c, PhysicsShape s) in Near(Sweep(origin, radius, dir, maxDistance), layerMask))
            {
                if (dir.sqrMagnitude == 0f)
                {
                    if (s.PointDistance(origin, out _, out _) <= radius) hits.Add(new RaycastHit(c, Vector3.zero, dir * -1f, 0f));
                    continue;
                }
                int result = s.Cast(origin, dir, radius, maxDistance, out float t, out Vector3 p, out Vector3 n);
                if (result == -1) hits.Add(new RaycastHit(c, Vector3.zero, dir * -1f, 0f));
                else if (result == 1) hits.Add(new RaycastHit(c, p, n, t));
            }
            return hits.ToArray();
        }

        /// <summary>The volume a cast passes through (for a quick box test).</summary>
        private static PhysicsShape Sweep(Vector3 origin, float radius, Vector3 dir, float maxDistance) =>
            PhysicsShape.Capsule(origin, origin + dir * MathF.Min(maxDistance, 1e6f), radius);

        public static int OverlapSphere(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach ((Collider c, PhysicsShape s) in Near(PhysicsShape.Capsule(position, position, radius), layerMask))
            {
                if (count == results.Length) break;
                if (s.PointDistance(position, out _, out _) <= radius) results[count++] = c;
            }
            return count;
        }

        /// <summary>The live colliders in layerMask whose box meets the volume's box, with their shapes.</summary>
        private static IEnumerable<(Collider, PhysicsShape)> Near(PhysicsShape volume, int layerMask)
        {
            for (int i = 0; i < Colliders.Count; i++)
            {
                Collider c = Colliders[i];
                if (!c.IsLive || !InMask(c, layerMask)) continue;
                PhysicsShape s = c.WorldShape();
                if (s.Touches(volume, 0f)) yield return (c, s);
            }
        }
    }
}
