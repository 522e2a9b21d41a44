// Stand-in for DeAudio's DeAudioGroup (DG.DeAudio): a plain stand-in, not Demigiant's code. Holds its volume and its sources.
using System.Collections.Generic;
using UnityEngine;

namespace DG.DeAudio
{
    public class DeAudioGroup
    {
        internal float volume = 1;
        internal readonly List<DeAudioSource> sources = new List<DeAudioSource>();

        public DeAudioSource GetExistingAudioSourceFor(AudioClip clip, bool ignorePaused = false, bool ignoreFadingOut = true)
        {
            return sources.Find(s => s.clip == clip && (s.isPlaying || !ignorePaused && s.isPaused) && !(ignoreFadingOut && s.isFadingOut));
        }

        public bool IsPlaying(AudioClip clip, bool ignorePaused = false)
        {
            return sources.Exists(s => s.clip == clip && (s.isPlaying || !ignorePaused && s.isPaused));
        }

        /// <summary>
        /// No sound is output here; DeAudio plays the clip through a Unity AudioSource.
        /// </summary>
        internal DeAudioSource Play(AudioClip clip, float volume, bool loop)
        {
            sources.RemoveAll(s => !s.isPlaying && !s.isPaused);
            DeAudioSource source = new DeAudioSource(clip, volume, loop);
            sources.Add(source);
            return source;
        }
    }
}
