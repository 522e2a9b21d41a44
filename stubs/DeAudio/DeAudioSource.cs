// Stand-in for DeAudio's DeAudioSource (DG.DeAudio): a plain stand-in, not Demigiant's code. It holds values and plays nothing:
// a clip "plays" until stopped or, unlooped, until its length has elapsed in unscaled time (audio ignores timeScale);
// fades move its volume over time and a finished fade-out stops it.
using UnityEngine;

namespace DG.DeAudio
{
    public class DeAudioSource
    {
        readonly float playVolume;
        readonly bool loop;
        bool stopped;
        bool paused;
        bool fadingOut;
        float playedTime;
        float resumedAt;
        float volume;
        float fadeFrom;
        float fadeTo;
        float fadeStart;
        float fadeTime = -1;

        internal DeAudioSource(AudioClip clip, float volume, bool loop)
        {
            this.clip = clip;
            this.volume = playVolume = volume;
            this.loop = loop;
            resumedAt = Time.unscaledTime;
        }

        internal AudioClip clip { get; }

        public float duration => clip == null ? 0 : clip.length;

        public bool isPlaying
        {
            get
            {
                Advance();
                return !stopped && !paused && (loop || playedTime + Time.unscaledTime - resumedAt < duration);
            }
        }

        public bool isFadingOut
        {
            get
            {
                Advance();
                return fadingOut;
            }
        }

        internal bool isPaused => !stopped && paused;

        public void Stop()
        {
            stopped = true;
            fadingOut = false;
            fadeTime = -1;
        }

        internal void Pause()
        {
            if (!paused)
            {
                playedTime += Time.unscaledTime - resumedAt;
                paused = true;
            }
        }

        public void FadeIn(float time = 1.5f)
        {
            FadeFrom(0, time);
        }

        public void FadeFrom(float fromVolume, float time = 1.5f)
        {
            StartFade(fromVolume, playVolume, time);
            fadingOut = false;
        }

        /// <summary>
        /// This stub ignores ignoreTimeScale and onCompleteBehaviour: fades always run on unscaled
        /// time and a finished fade-out always stops the source, whereas DeAudio honours both
        /// arguments.
        /// </summary>
        public void FadeOut(float time = 1.5f, bool ignoreTimeScale = true, FadeBehaviour onCompleteBehaviour = FadeBehaviour.Stop)
        {
            Advance();
            StartFade(volume, 0, time);
            fadingOut = true;
        }

        void StartFade(float from, float to, float time)
        {
            volume = fadeFrom = from;
            fadeTo = to;
            fadeTime = time;
            fadeStart = Time.unscaledTime;
            Advance();
        }

        void Advance()
        {
            if (fadeTime < 0)
            {
                return;
            }
            float t = fadeTime == 0 ? 1 : (Time.unscaledTime - fadeStart) / fadeTime;
            volume = fadeFrom + (fadeTo - fadeFrom) * Mathf.Clamp01(t);
            if (t < 1)
            {
                return;
            }
            fadeTime = -1;
            if (fadingOut)
            {
                Stop();
            }
        }
    }
}
