/*
 * Backs a volume selector for one of four channels, chosen by volumeType. The options are 21
 * percent steps, each carrying its number. OnValueSelected turns the chosen number into a 0–1
 * multiplier for DeAudio, and the SFX channel drives six audio groups at once. Each channel has
 * its own save key; Main defaults to 60 and the others default to 100.
 */
using System.Collections.Generic;
using DG.DeAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class MainVolumeSelectionInjector : AbstractSelectorInjector
{
    public enum VolumeType
    {
        Main,
        Music,
        SFX,
        Voices
    }
    
    public VolumeType volumeType;

    protected override string SaveKey => GetSaveKey();
    protected override int DefaultValue => volumeType == VolumeType.Main ? 60 : 100;
    protected override List<(string, int)> Options => GenerateVolumeOptions();

    protected override void OnValueSelected(int value)
    {
        // Casting before dividing makes 45 give 0.45; integer division would turn every step below
        // 100 into zero.
        float volumeMultiplier = (float) value / 100;
        switch (volumeType)
        {
            case VolumeType.Main:
                // Main sets the global volume instead of a group volume.
                DeAudioManager.globalVolume = volumeMultiplier;
                break;
            case VolumeType.Music:
                DeAudioManager.SetVolume(DeAudioGroupId.Music, volumeMultiplier); 
                break;
            case VolumeType.SFX:
                DeAudioManager.SetVolume(DeAudioGroupId.FX, volumeMultiplier);
                DeAudioManager.SetVolume(DeAudioGroupId.UI_Major, volumeMultiplier);
                DeAudioManager.SetVolume(DeAudioGroupId.UI_Minor, volumeMultiplier);
                DeAudioManager.SetVolume(DeAudioGroupId.Ambient, volumeMultiplier);
                DeAudioManager.SetVolume(DeAudioGroupId.CreatureAttack, volumeMultiplier);
                DeAudioManager.SetVolume(DeAudioGroupId.CreatureSpecial, volumeMultiplier);
                break;
            case VolumeType.Voices:
                DeAudioManager.SetVolume(DeAudioGroupId.CreatureVoice, volumeMultiplier);
                break;
        }
    }

    private List<(string, int)> GenerateVolumeOptions()
    {
        List<(string, int)> newOptions = new List<(string, int)>();
        // Steps of 5 from 0 to 100 inclusive give 21 options, for example the label "35%" with the
        // value 35.
        for (int i = 0; i <= 100; i += 5)
        {
            newOptions.Add((string.Format("{0}%", i), i));
        }

        return newOptions;
    }

    private string GetSaveKey()
    {
        switch (volumeType)
        {
            case VolumeType.Main:
                return "MainVolume";
            case VolumeType.Music:
                return "MusicVolume";
            case VolumeType.SFX:
                return "SFXVolume";
            case VolumeType.Voices:
                return "VoicesVolume";
            // A type not listed above falls back to the Main key.
            default:
                return "MainVolume";
        }
    }
}
