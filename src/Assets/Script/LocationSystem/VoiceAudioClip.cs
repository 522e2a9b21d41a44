using System;
using DG.DeAudio;
using UnityEngine;

[Serializable]
public class VoiceAudioClip
{
    public DeAudioClipDataVariant audio;
    
    /// <summary> If true then we will lower the volume of the voice when another voice plays, then fade it back to max</summary>
    public bool fadeOutWhenOtherVoicePlays = true;
    
    /// <summary> The lerp time which applies the lower and lift volume commands </summary>
    [Range(0, 3)] 
    public float fadeOutDuration = 0.5f;
}
