using System;
using UnityEngine;

namespace DG.DeAudio
{
    /// <summary>
    /// Defines an audio collection, played by <see cref="DeAudioManager"/>
    /// </summary>
    [Obsolete("This was a test, but using DeAudioClipData inside custom classes is much better in my opinion, so I abandoned it")]
    public class DeAudioCollection : MonoBehaviour
    {
        public DeAudioClipData[] data;
        public AudioSource previewSource;

        void Awake()
        {
            // Delete audio sources in awake to avoid double volume source
            if (previewSource != null)
            {
                Destroy(previewSource);
                previewSource = null;
            }
        }
    }
}
