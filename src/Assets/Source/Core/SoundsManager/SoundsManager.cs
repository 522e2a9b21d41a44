/*
 * Static front end over DeAudio for one-shot cues, voice lines and a music low-pass toggle.
 * Initialize runs once: it caches the sounds asset and calls DeAudioManager.Init. The SoundsHolder
 * property triggers it lazily. Only one voice source is tracked at a time.
 */
using System;
using DG.DeAudio;
using UnityEngine;

public static class SoundsManager
{
    static bool initialized;

    static SoundsHolderScriptableObject soundsHolder;

    private static DeAudioSource currentVoiceAudioSource;
    private static VoiceAudioClip currentVoiceAudioClip;

    public static SoundsHolderScriptableObject SoundsHolder
    {
        get
        {
            Initialize();
            return soundsHolder;
        }
    }

    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        soundsHolder = ConstantsManager.BattleConfig.soundsHolder;

        DeAudioManager.Init();

        initialized = true;
    }

    public static void PlaySound(DeAudioClipData audio)
    {
        // Playback failures are swallowed, so a broken cue does not interrupt the caller.
        try
        {
            DeAudioManager.Play(audio);
        }
        catch (Exception e)
        {

        }
    }

    public static void PlaySound(DeAudioClipDataVariant audio)
    {
        // Null cues and cues with an empty variants array return before DeAudio is called.
        if (audio == null || audio.variants.Length == 0)
        {
            return;
        }

        try
        {
            PlaySound(audio.GetClipData());
        }
        catch (Exception e)
        {

        }
    }

    public static void PlayVoiceSound(VoiceAudioClip voiceClip)
    {
        if (voiceClip == null || voiceClip.audio.variants.Length == 0)
        {
            return;
        }

        // A previous voice is faded only when its own clip asks for it. Otherwise both play
        // together, and tracking moves to the new source either way.
        if (currentVoiceAudioClip != null && currentVoiceAudioClip.fadeOutWhenOtherVoicePlays)
        {
            FadeOutCurrentVoiceSound();
        }

        currentVoiceAudioSource = DeAudioManager.Play(voiceClip.audio.GetClipData());
        currentVoiceAudioClip = voiceClip;
    }

    public static void FadeOutCurrentVoiceSound()
    {
        if (currentVoiceAudioSource == null)
        {
            return;
        }

        if (!currentVoiceAudioSource.isPlaying)
        {;
            return;
        }

        // Uses the fade length of the tracked clip, which PlayVoiceSound sets together with the
        // source.
        currentVoiceAudioSource.FadeOut(currentVoiceAudioClip.fadeOutDuration);
    }

    /// <summary>
    /// Reads the soundsHolder field directly, not the SoundsHolder property, so Initialize must
    /// already have run or the field is null and this throws.
    /// </summary>
    public static void ToggleLowPassFilter(bool toggle)
    {
        if (toggle)
        {
            soundsHolder.musicAudioMixer.SetFloat("LowpassFrequencyMusic", 600);
            soundsHolder.musicAudioMixer.SetFloat("LowpassFrequencyAmbient", 600);
        }
        else
        {
            soundsHolder.musicAudioMixer.SetFloat("LowpassFrequencyMusic", 22000);
            soundsHolder.musicAudioMixer.SetFloat("LowpassFrequencyAmbient", 22000);
        }
    }
}
