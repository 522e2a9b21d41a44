// Stand-in for UnityEngine.AudioClip, AudioSource and UnityEngine.Audio.AudioMixer: held values, no sound data. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }
    }
}
