/*
 * Applies a biome's look and sound to the battle board: the board sprite, the background material
 * colour, an optional post-processing profile, an optional background effect and the battle music.
 * LoadBiomeAppearance remembers the biome so that LoadCurrentBiomeMusic and StopMusic can act on
 * it later. A static Instance is set in Awake.
 */
using DG.DeAudio;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class BoardAppearanceManager : MonoBehaviour
{
    [SerializeField]
    private Image boardImage;
    [SerializeField]
    private Image abstractBackground;
    [SerializeField]
    private Volume postProcessingRenderer;

    BiomeSettingsScriptableObject currentBiome;
    public static BoardAppearanceManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void LoadBiomeAppearance(BiomeSettingsScriptableObject biome)
    {
        currentBiome = biome;
        boardImage.sprite = biome.board;
        // Set the board background color
        abstractBackground.material.SetColor("_Color", biome.backgroundColor);
        // Set post processing profile
        if (biome.postProcessingProfile != null)
        {
            postProcessingRenderer.profile = biome.postProcessingProfile;
        }
        // Load background vfx prefab
        if (biome.vfxPrefab != null)
        {
            // Parents the effect to the board image and centres it on the board; each call
            // instantiates a new copy.
            GameObject.Instantiate(biome.vfxPrefab,
                boardImage.transform).transform.localPosition = Vector3.zero;
        }
        // Load background music
        LoadMusic(biome);
    }

    public void LoadCurrentBiomeMusic()
    {
        LoadMusic(currentBiome);
    }

    public void LoadMusic(BiomeSettingsScriptableObject biome)
    {
        // A biome without a battle theme plays no ambiance either, because this returns before the
        // ambiance is reached.
        if (biome.battleTheme == null)
        {
            return;
        }
        DeAudioManager.FadeIn(biome.battleTheme, 0.5f);
        if (biome.ambiance != null)
        {
            DeAudioManager.FadeIn(biome.ambiance, 0.5f);
        }
    }

    public void StopMusic(float fadeOutDuration = 1.0f)
    {
        // Returns without doing anything when no biome has been loaded yet or the loaded biome has
        // no battle theme.
        if (currentBiome?.battleTheme == null)
        {
            return;
        }

        // Fade out and stop music
        currentBiome.battleTheme.GetAudioSource()?.FadeOut(fadeOutDuration, true, FadeBehaviour.Stop);
        if (currentBiome.ambiance != null)
        {
            currentBiome.ambiance.GetAudioSource()?.FadeOut(fadeOutDuration, true, FadeBehaviour.Stop);
        }
    }
}
