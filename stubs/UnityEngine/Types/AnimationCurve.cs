// Stand-in for UnityEngine.Keyframe and AnimationCurve: stored keys, not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keys are only stored here: unlike Unity's curve, nothing evaluates them.
    /// </summary>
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
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys;
        }
    }
}
