/*
 * Asset holding a visual effect, its audio variant, Odin-serialized effect variables, and a scale
 * and 2D offset, with defaults of 200 and zero.
 */
using DG.DeAudio;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;
using UnityEngine.VFX;

[CreateAssetMenu(fileName = "VfxData", menuName = "ScriptableObjects/VFX Data", order = 1)]
public class VfxDataScriptableObject : SerializedScriptableObject
{
    public VisualEffectAsset vfx;
    public DeAudioClipDataVariant audio;
    [OdinSerialize]
    [NonSerialized]
    public VfxVariables vfxVariables = null;

    public float scale = 200f;
    public Vector2 offset = Vector2.zero;
}
