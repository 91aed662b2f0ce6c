// Stand-in for PathCreation.VertexPath (Sebastian Lague's Path Creator): a path through points,
// followed by straight lines between them. The points are local to a transform and are read in
// world space at each query, so the path follows that transform. Time t runs from 0 at the first
// point to 1 at the last, in proportion to distance; EndOfPathInstruction says what happens
// outside [0, 1]. The rotation at a distance looks along the segment there, with the world up
// as up.
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public class VertexPath
    {
        private readonly List<Vector3> _localPoints;
        private readonly Transform _transform;

        public VertexPath(List<Vector3> localPoints, Transform transform)
        {
            _localPoints = localPoints;
            _transform = transform;
        }

        public float length
        {
            get
            {
                float total = 0f;
                for (int i = 1; i < _localPoints.Count; i++)
                {
                    total += Vector3.Distance(WorldPoint(i - 1), WorldPoint(i));
                }
                return total;
            }
        }

        public Vector3 GetPointAtTime(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            if (_localPoints.Count == 0)
            {
                return _transform.position;
            }
            int segment = FindSegment(t, endOfPathInstruction, out float along);
            if (segment < 0)
            {
                return WorldPoint(0);
            }
            return Vector3.Lerp(WorldPoint(segment), WorldPoint(segment + 1), along);
        }

        public Vector3 GetPointAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            return GetPointAtTime(dst / length, endOfPathInstruction);
        }

        public Quaternion GetRotationAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            int segment = FindSegment(dst / length, endOfPathInstruction, out float along);
            if (segment < 0)
            {
                return _transform.rotation;
            }
            return Quaternion.LookRotation(WorldPoint(segment + 1) - WorldPoint(segment));
        }

        private Vector3 WorldPoint(int index)
        {
            return _transform.TransformPoint(_localPoints[index]);
        }

        // Finds the segment (index of its first point) at time t and the fraction along it;
        // -1 when the path has no segment.
        private int FindSegment(float t, EndOfPathInstruction endOfPathInstruction, out float along)
        {
            along = 0f;
            if (_localPoints.Count < 2)
            {
                return -1;
            }

            switch (endOfPathInstruction)
            {
                case EndOfPathInstruction.Loop:
                    t -= System.MathF.Floor(t);
                    break;
                case EndOfPathInstruction.Reverse:
                    t -= 2f * System.MathF.Floor(t / 2f);
                    t = t > 1f ? 2f - t : t;
                    break;
                default:
                    t = Mathf.Clamp01(t);
                    break;
            }

            float target = t * length;
            float covered = 0f;
            int last = _localPoints.Count - 2;
            for (int i = 0; i <= last; i++)
            {
                float segmentLength = Vector3.Distance(WorldPoint(i), WorldPoint(i + 1));
                if (covered + segmentLength >= target || i == last)
                {
                    along = segmentLength > 0f ? Mathf.Clamp01((target - covered) / segmentLength) : 0f;
                    return i;
                }
                covered += segmentLength;
            }
            return last;
        }
    }
}
