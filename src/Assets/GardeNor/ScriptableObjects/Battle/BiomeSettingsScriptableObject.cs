/*
 * How a biome's battle looks and sounds: board sprite, background colour, post-processing profile,
 * effects prefab, battle theme and ambience.
 */
using DG.DeAudio;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(fileName = "BiomeSettings", menuName = "ScriptableObjects/Encounters/Biome Settings", order = 1)]
public class BiomeSettingsScriptableObject : ScriptableObject
{
    public Sprite board;
    public Color backgroundColor = Color.white;
    public VolumeProfile postProcessingProfile;
    public GameObject vfxPrefab;
    public DeAudioClipData battleTheme;
    public DeAudioClipData ambiance;
}
