// Stand-in for UnityEngine.AudioClip, AudioSource and UnityEngine.Audio.AudioMixer: held values, no sound data. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private int samples;
        private int frequency;

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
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

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
