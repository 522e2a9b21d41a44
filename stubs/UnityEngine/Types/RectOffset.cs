// Stand-in for UnityEngine.RectOffset: four stored paddings, not Unity's code.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        /// <summary>
        /// These paddings are read-only here; Unity's can be set.
        /// </summary>
        public int left => m_Left;
        public int right => m_Right;
        public int top => m_Top;
        public int bottom => m_Bottom;
    }
}
