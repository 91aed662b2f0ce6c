// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 min => m_Center - m_Extents;

        public Vector3 max => m_Center + m_Extents;
    }
}
