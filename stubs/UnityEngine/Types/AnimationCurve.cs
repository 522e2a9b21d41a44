// Stand-in for UnityEngine.Keyframe and AnimationCurve: stored keys evaluated linearly, not Unity's code.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
        }

        public float time => m_Time;
        public float value => m_Value;
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys ?? Array.Empty<Keyframe>();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            for (int i = 1; i < m_Keys.Length; i++)
            {
                Keyframe a = m_Keys[i - 1], b = m_Keys[i];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }
}
