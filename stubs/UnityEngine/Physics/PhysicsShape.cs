// Stand-in for the shape maths of Unity's physics engine (Unity engine): a collider in world space as a
// rounded core (a segment with a radius for spheres, capsules and character controllers; an oriented
// box for box colliders), with point distance, shape distance and ray/sphere casts.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool Box;
        public Vector3 A, B;     // segment ends (A == B for a sphere); A is the centre of a box
        public float R;          // radius around the segment; 0 for a box
        public Quaternion Rot;   // box orientation
        public Vector3 Half;     // box half extents
        public Vector3 Min, Max; // world AABB

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float r)
        {
            var s = new PhysicsShape { A = a, B = b, R = r };
            s.Min = new Vector3(MathF.Min(a.x, b.x) - r, MathF.Min(a.y, b.y) - r, MathF.Min(a.z, b.z) - r);
            s.Max = new Vector3(MathF.Max(a.x, b.x) + r, MathF.Max(a.y, b.y) + r, MathF.Max(a.z, b.z) + r);
            return s;
        }

        /// <summary>A capsule of the given total height along a unit axis; a sphere when height is at
        /// most twice the radius.</summary>
        public static PhysicsShape Capsule(Vector3 centre, Vector3 axis, float r, float height)
        {
            Vector3 h = axis * MathF.Max(height * 0.5f - r, 0f);
            return Capsule(centre - h, centre + h, r);
        }

        public static PhysicsShape MakeBox(Vector3 centre, Quaternion rot, Vector3 half)
        {
            var s = new PhysicsShape { Box = true, A = centre, B = centre, Rot = rot, Half = half };
            Vector3 x = Rotate(rot, new Vector3(half.x, 0, 0)), y = Rotate(rot, new Vector3(0, half.y, 0)),
                z = Rotate(rot, new Vector3(0, 0, half.z));
            var e = new Vector3(MathF.Abs(x.x) + MathF.Abs(y.x) + MathF.Abs(z.x),
                MathF.Abs(x.y) + MathF.Abs(y.y) + MathF.Abs(z.y), MathF.Abs(x.z) + MathF.Abs(y.z) + MathF.Abs(z.z));
            s.Min = centre - e;
            s.Max = centre + e;
            return s;
        }

        public Vector3 Centre => (A + B) * 0.5f;

        public bool Touches(in PhysicsShape o, float margin) =>
            Min.x <= o.Max.x + margin && o.Min.x <= Max.x + margin && Min.y <= o.Max.y + margin &&
            o.Min.y <= Max.y + margin && Min.z <= o.Max.z + margin && o.Min.z <= Max.z + margin;

        // ---- rotation by the quaternion's components ----

        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Vector3 InverseRotate(Quaternion q, Vector3 v) => Rotate(new Quaternion(-q.x, -q.y, -q.z, q.w), v);

        // ---- closest points ----

        /// <summary>Closest point of the core (segment or box) to p; p itself when inside a box.</summary>
        public Vector3 CoreClosest(Vector3 p)
        {
            if (Box)
            {
                Vector3 l = InverseRotate(Rot, p - A);
                l = new Vector3(Math.Clamp(l.x, -Half.x, Half.x), Math.Clamp(l.y, -Half.y, Half.y), Math.Clamp(l.z, -Half.z, Half.z));
                return A + Rotate(Rot, l);
            }
            Vector3 d = B - A;
            float dd = Vector3.Dot(d, d);
            return dd <= 1e-12f ? A : A + d * Math.Clamp(Vector3.Dot(p - A, d) / dd, 0f, 1f);
        }

        /// <summary>Outward normal of the nearest box face to p (local test), and p's depth below it.</summary>
        Vector3 FaceNormal(Vector3 p, out float depth)
        {
            Vector3 l = InverseRotate(Rot, p - A);
            float dx = Half.x - MathF.Abs(l.x), dy = Half.y - MathF.Abs(l.y), dz = Half.z - MathF.Abs(l.z);
            Vector3 n;
            if (dx <= dy && dx <= dz) { depth = dx; n = new Vector3(l.x < 0 ? -1 : 1, 0, 0); }
            else if (dy <= dz) { depth = dy; n = new Vector3(0, l.y < 0 ? -1 : 1, 0); }
            else { depth = dz; n = new Vector3(0, 0, l.z < 0 ? -1 : 1); }
            return Rotate(Rot, n);
        }

        /// <summary>Outward normal of the rounded shape at p (p on or near its surface).</summary>
        Vector3 NormalAt(Vector3 p, Vector3 fallback, out Vector3 core)
        {
            core = CoreClosest(p);
            Vector3 d = p - core;
            float len = d.magnitude;
            if (len > 1e-6f) return d / len;
            return Box ? FaceNormal(p, out _) : fallback;
        }

        /// <summary>Signed distance from p to the surface (negative inside), the nearest surface point and
        /// the outward normal there.</summary>
        public float PointDistance(Vector3 p, out Vector3 surface, out Vector3 normal)
        {
            Vector3 core = CoreClosest(p);
            Vector3 d = p - core;
            float len = d.magnitude;
            if (len > 1e-6f || !Box)
            {
                normal = len > 1e-6f ? d / len : Vector3.up;
                surface = core + normal * R;
                return len - R;
            }
            normal = FaceNormal(p, out float depth);
            surface = p + normal * depth;
            return -depth;
        }

        /// <summary>Signed distance between two shapes (negative: penetration depth), the nearest points
        /// on each surface, and the normal pointing from b toward a.</summary>
        public static float Distance(in PhysicsShape a, in PhysicsShape b, out Vector3 pa, out Vector3 pb, out Vector3 n)
        {
            Vector3 ca, cb;
            if (!a.Box && !b.Box) SegmentSegment(a.A, a.B, b.A, b.B, out ca, out cb);
            else
            {
                // Alternating projections between two convex cores converge to a closest pair.
                ca = a.CoreClosest(b.Centre);
                cb = b.CoreClosest(ca);
                for (int i = 0; i < 32; i++)
                {
                    Vector3 na = a.CoreClosest(cb), nb = b.CoreClosest(na);
                    bool done = (na - ca).sqrMagnitude < 1e-14f && (nb - cb).sqrMagnitude < 1e-14f;
                    ca = na;
                    cb = nb;
                    if (done) break;
                }
            }
            Vector3 d = ca - cb;
            float len = d.magnitude;
            if (len > 1e-5f)
            {
                n = d / len;
                pa = ca - n * a.R;
                pb = cb + n * b.R;
                return len - a.R - b.R;
            }
            // The cores overlap: separate along the axis of least overlap.
            float depth = 0f;
            if (a.Box || b.Box) depth = Separation(a, b, out n);
            else
            {
                n = a.Centre - b.Centre;
                n = n.sqrMagnitude > 1e-12f ? n.normalized : Vector3.up;
            }
            pa = ca - n * a.R;
            pb = ca + n * (depth + b.R);
            return -depth - a.R - b.R;
        }

        static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            if (a <= 1e-12f && e <= 1e-12f) { s = 0; t = 0; }
            else if (a <= 1e-12f) { s = 0; t = Math.Clamp(f / e, 0f, 1f); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0; s = Math.Clamp(-c / a, 0f, 1f); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Math.Clamp((b * f - c * e) / den, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Math.Clamp(-c / a, 0f, 1f); }
                    else if (t > 1) { t = 1; s = Math.Clamp((b - c) / a, 0f, 1f); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // ---- separating axes of two overlapping cores (a segment is a box with one half extent) ----

        void Axes(out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 h)
        {
            if (Box)
            {
                x = Rotate(Rot, new Vector3(1, 0, 0)); y = Rotate(Rot, new Vector3(0, 1, 0)); z = Rotate(Rot, new Vector3(0, 0, 1));
                h = Half;
                return;
            }
            Vector3 d = B - A;
            float len = d.magnitude;
            x = len > 1e-6f ? d / len : Vector3.up;
            y = Vector3.Cross(x, MathF.Abs(x.y) < 0.9f ? Vector3.up : new Vector3(1, 0, 0)).normalized;
            z = Vector3.Cross(x, y);
            h = new Vector3(len * 0.5f, 0, 0);
        }

        static Vector3 Pick(int i, Vector3 x, Vector3 y, Vector3 z) => i == 0 ? x : i == 1 ? y : z;

        /// <summary>Smallest overlap of the two cores over the separating axes, and that axis from b toward a.</summary>
        static float Separation(in PhysicsShape a, in PhysicsShape b, out Vector3 n)
        {
            a.Axes(out Vector3 a0, out Vector3 a1, out Vector3 a2, out Vector3 ha);
            b.Axes(out Vector3 b0, out Vector3 b1, out Vector3 b2, out Vector3 hb);
            Vector3 between = a.Centre - b.Centre;
            float best = float.MaxValue;
            n = Vector3.up;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? Pick(i, a0, a1, a2) : i < 6 ? Pick(i - 3, b0, b1, b2)
                    : Vector3.Cross(Pick((i - 6) / 3, a0, a1, a2), Pick((i - 6) % 3, b0, b1, b2));
                float len = axis.magnitude;
                if (len < 1e-6f) continue;
                axis /= len;
                float ra = MathF.Abs(Vector3.Dot(a0, axis)) * ha.x + MathF.Abs(Vector3.Dot(a1, axis)) * ha.y + MathF.Abs(Vector3.Dot(a2, axis)) * ha.z;
                float rb = MathF.Abs(Vector3.Dot(b0, axis)) * hb.x + MathF.Abs(Vector3.Dot(b1, axis)) * hb.y + MathF.Abs(Vector3.Dot(b2, axis)) * hb.z;
                float s = Vector3.Dot(between, axis), overlap = ra + rb - MathF.Abs(s);
                if (overlap < best)
                {
                    best = overlap;
                    n = s < 0 ? axis * -1f : axis;
                }
            }
            return MathF.Max(best, 0f);
        }

        // ---- casts ----

        float CoreGap(Vector3 p, float rr) => (p - CoreClosest(p)).magnitude - rr;

        /// <summary>Sweeps a sphere of the given radius (0 for a ray) from o along the unit direction dir.
        /// Returns 0 on a miss, -1 when the sphere already overlaps the shape at o, 1 on a hit with its
        /// travel distance t, the point on the shape's surface and the surface normal.</summary>
        public int Cast(Vector3 o, Vector3 dir, float radius, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            const float eps = 1e-5f;
            t = 0;
            point = Vector3.zero;
            normal = Vector3.zero;
            float rr = R + radius;
            if (CoreGap(o, rr) <= 0) return -1;
            if (Box && rr == 0f)
            {
                int slab = Slab(o, dir, maxDistance, out t, out point, out normal);
                return slab == 2 ? -1 : slab;
            }
            float start = 0f;
            if (Box)
            {
                // A sphere meeting a box face first is the ray meeting the grown box inside that face.
                PhysicsShape grown = this;
                grown.Half += new Vector3(rr, rr, rr);
                int slab = grown.Slab(o, dir, maxDistance, out t, out point, out normal);
                if (slab == 0) return 0;
                if (slab == 1)
                {
                    Vector3 l = InverseRotate(Rot, point - A);
                    int outside = (MathF.Abs(l.x) > Half.x + eps ? 1 : 0) + (MathF.Abs(l.y) > Half.y + eps ? 1 : 0) + (MathF.Abs(l.z) > Half.z + eps ? 1 : 0);
                    if (outside <= 1)
                    {
                        point -= normal * rr;
                        return 1;
                    }
                    start = t;
                }
            }
            // Limit the search to the bounding sphere of the shape grown by the cast radius.
            Vector3 c = Centre;
            float br = (Box ? Half.magnitude : (B - A).magnitude * 0.5f) + rr;
            Vector3 oc = o - c;
            float bq = Vector3.Dot(oc, dir), disc = bq * bq - (Vector3.Dot(oc, oc) - br * br);
            if (disc < 0) return 0;
            float sq = MathF.Sqrt(disc), t0 = MathF.Max(-bq - sq, start), t1 = MathF.Min(-bq + sq, maxDistance);
            if (t0 > t1) return 0;
            // The gap along the ray is convex: find where it is smallest, then the first point where it
            // is zero.
            float tm;
            if (!Box)
            {
                SegmentSegment(o + dir * t0, o + dir * t1, A, B, out Vector3 onRay, out _);
                tm = t0 + Vector3.Dot(onRay - (o + dir * t0), dir);
            }
            else
            {
                float lo = t0, hi = t1;
                for (int i = 0; i < 40 && hi - lo > 1e-4f; i++)
                {
                    float m1 = lo + (hi - lo) * 0.382f, m2 = lo + (hi - lo) * 0.618f;
                    if (CoreGap(o + dir * m1, rr) <= CoreGap(o + dir * m2, rr)) hi = m2; else lo = m1;
                }
                tm = (lo + hi) * 0.5f;
            }
            if (CoreGap(o + dir * tm, rr) > eps) return 0;
            float low = t0, high = tm;
            for (int i = 0; i < 40 && high - low > 1e-6f; i++)
            {
                float m = (low + high) * 0.5f;
                if (CoreGap(o + dir * m, rr) <= eps) high = m; else low = m;
            }
            t = high;
            Vector3 p = o + dir * high;
            normal = NormalAt(p, dir * -1f, out Vector3 core);
            point = core + normal * R;
            return 1;
        }

        /// <summary>Exact ray against the box by its three slabs: 0 miss, 1 hit, 2 the ray starts inside.</summary>
        int Slab(Vector3 o, Vector3 dir, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            Vector3 lo = InverseRotate(Rot, o - A), ld = InverseRotate(Rot, dir);
            float enter = 0f, exit = maxDistance;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z,
                    h = i == 0 ? Half.x : i == 1 ? Half.y : Half.z;
                if (MathF.Abs(di) < 1e-9f)
                {
                    if (MathF.Abs(oi) > h) { t = 0; point = normal = Vector3.zero; return 0; }
                    continue;
                }
                float ta = (-h - oi) / di, tb = (h - oi) / di;
                float near = MathF.Min(ta, tb), far = MathF.Max(ta, tb);
                if (near > enter) { enter = near; axis = i; sign = di > 0 ? -1f : 1f; }
                exit = MathF.Min(exit, far);
            }
            t = enter;
            point = o + dir * enter;
            normal = Vector3.zero;
            if (axis < 0) return exit >= 0f ? 2 : 0;
            normal = Rotate(Rot, new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0));
            return enter <= exit ? 1 : 0;
        }
    }
}
