/*
 * Holds the serialized settings for playing one clip: group, volume, pitch, random pitch range and
 * loop. It also has helpers that pass the clip on to DeAudioManager to play, stop, pause or look
 * up. DeAudioClipDataVariant picks one of several such entries at random and never returns the
 * same index twice in a row.
 */
using UnityEngine;

namespace DG.DeAudio
{
    /// <summary>
    /// Class that has all the basic data necessary <para/>
    /// to play a clip with a random pitch delta
    /// </summary>
    [System.Serializable]
    public class DeAudioClipData
    {
        public AudioClip clip;
        public DeAudioGroupId groupId = DeAudioGroupId.FX;
        public float volume = 1;
        public float pitch = 1;
        /// <summary>
        /// The half-width of the random pitch range around pitch; zero means the pitch is fixed.
        /// </summary>
        public float randomPitchDelta;
        public bool loop;

        public DeAudioClipData(DeAudioGroupId groupId, float volume = 1, float pitch = 1, bool loop = false)
        {
            this.groupId = groupId;
            this.volume = volume;
            this.pitch = pitch;
            this.loop = loop;
        }
	
        /// <summary>
        /// Volume and pitch keep their field defaults of 1.
        /// </summary>
        public DeAudioClipData(DeAudioGroupId groupId, bool loop)
        {
            this.groupId = groupId;
            this.loop = loop;
        }

        public DeAudioClipData()
        {
            volume = 1;
            pitch = 1;
            loop = false;
        }

        /// <summary>
        /// With pitch 1 and delta 0.2, the result falls in [0.8, 1.2]. Both ends are clamped at
        /// zero, so pitch 0.1 with delta 0.3 gives [0, 0.4].
        /// </summary>
        public float GetRandomPitch()
        {
            if (randomPitchDelta == 0) return pitch;
            float pitchMin = Mathf.Max(0f, pitch - randomPitchDelta);
            float pitchMax = Mathf.Max(0f, pitch + randomPitchDelta);
            return Random.Range(pitchMin, pitchMax);
        }

        public DeAudioSource Play()
        {
            return DeAudioManager.Play(this);
        }

        public void Stop()
        {
            // Stop and Pause identify the sound only by its clip.
            DeAudioManager.Stop(clip);
        }

        public void Pause()
        {
            DeAudioManager.Pause(clip);
        }

        public DeAudioSource GetAudioSource(bool ignorePaused = false, bool ignoreFadingOut = true)
        {
            // Looks up a source already holding this clip inside this entry's group.
            return DeAudioManager.GetAudioGroup(groupId).GetExistingAudioSourceFor(clip, ignorePaused, ignoreFadingOut);
        }

        public bool IsPlaying()
        {
            // A null clip reports false without querying any group.
            if (clip == null) return false;
            
            return DeAudioManager.GetAudioGroup(groupId).IsPlaying(clip, true);
        }
    }
    
    [System.Serializable]
    public class DeAudioClipDataVariant
    {
        public DeAudioClipData[] variants;
        /// <summary>
        /// Starts at -1, so the first pick may be any index.
        /// </summary>
        private int _lastReturnedIndex = -1;
        
        public DeAudioClipData GetClipData()
        {
            int length = variants.Length;
            if (length == 0) return null;
            // Returned early because, with one variant, the reroll loop below could never find a
            // different index once that index had been stored.
            if (length == 1) return variants[0];
        
            int randomIndex = UnityEngine.Random.Range(0, length);
            // Rerolls until the index differs from the last pick; with 3 variants and a last pick
            // of 1, only 0 or 2 can come back.
            while (randomIndex == _lastReturnedIndex)
            {
                randomIndex = UnityEngine.Random.Range(0, length);
            }
            
            _lastReturnedIndex = randomIndex;
            return variants[randomIndex];
        }
    }
}
