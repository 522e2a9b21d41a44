// Stand-in for DeAudio's DeAudioManager (DG.DeAudio): a plain stand-in, not Demigiant's code. It holds the groups, their
// sources and volumes, and plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.DeAudio
{
    public static class DeAudioManager
    {
        static readonly Dictionary<DeAudioGroupId, DeAudioGroup> groups = new Dictionary<DeAudioGroupId, DeAudioGroup>();

        public static float globalVolume { get; set; } = 1;

        /// <summary>
        /// This stub's Init takes no settings and only adds missing groups, so calling it again
        /// keeps existing sources; DeAudio's Init sets up its manager.
        /// </summary>
        public static void Init()
        {
            foreach (DeAudioGroupId id in Enum.GetValues(typeof(DeAudioGroupId)))
            {
                if (!groups.ContainsKey(id))
                {
                    groups[id] = new DeAudioGroup();
                }
            }
        }

        public static DeAudioGroup GetAudioGroup(DeAudioGroupId groupId)
        {
            Init();
            return groups[groupId];
        }

        public static DeAudioSource Play(DeAudioClipData clipData)
        {
            return GetAudioGroup(clipData.groupId).Play(clipData.clip, clipData.volume, clipData.loop);
        }

        public static DeAudioSource FadeIn(DeAudioClipData clipData, float time = 1.5f)
        {
            DeAudioSource source = Play(clipData);
            source.FadeIn(time);
            return source;
        }

        public static DeAudioSource Crossfade(DeAudioClipData clipData, float time = 1.5f)
        {
            FadeOut(GetAudioGroup(clipData.groupId), time);
            return FadeIn(clipData, time);
        }

        public static void FadeSourcesOut(float time = 1.5f)
        {
            foreach (DeAudioGroup group in groups.Values)
            {
                FadeOut(group, time);
            }
        }

        public static void SetVolume(DeAudioGroupId groupId, float volume)
        {
            GetAudioGroup(groupId).volume = volume;
        }

        public static void Stop(AudioClip clip)
        {
            foreach (DeAudioGroup group in groups.Values)
            {
                group.sources.FindAll(s => s.clip == clip).ForEach(s => s.Stop());
            }
        }

        public static void Pause(AudioClip clip)
        {
            foreach (DeAudioGroup group in groups.Values)
            {
                group.sources.FindAll(s => s.clip == clip && s.isPlaying).ForEach(s => s.Pause());
            }
        }

        static void FadeOut(DeAudioGroup group, float time)
        {
            group.sources.FindAll(s => s.isPlaying).ForEach(s => s.FadeOut(time));
        }
    }
}
