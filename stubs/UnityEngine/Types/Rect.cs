// Stand-in for UnityEngine.Rect: a plain stored rectangle, not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// x, y, width and height are read-only here, while Unity's can be set.
    /// </summary>
    [Serializable]
    public struct Rect
    {
        [SerializeField] private float m_XMin;
        [SerializeField] private float m_YMin;
        [SerializeField] private float m_Width;
        [SerializeField] private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x => m_XMin;
        public float y => m_YMin;
        public float width => m_Width;
        public float height => m_Height;
    }
}
