/*
 * Collects every post-processing VolumeProfile the game may use: a fixed list from the inspector
 * plus the biome profiles of all encounter biomes and all boss main encounters. The property
 * builds the array again on each read, and a profile shared by several biomes appears once per
 * biome.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(fileName = "AccessibilityConfig", menuName = "ScriptableObjects/AccessibilityConfig", order = 1)]
public class AccessibilityConfigScriptableObject : ScriptableObject
{
    [SerializeField] VolumeProfile[] postProcessingRenderers;
    [SerializeField] EncountersScriptableObject allEncounters;

    /// <summary>
    /// The inspector profiles come first, followed by encounter biomes in encounter order and then
    /// bosses in boss order.
    /// </summary>
    public VolumeProfile[] PostProcessingRenderers => postProcessingRenderers.Concat(GetVolumeProfilesFromEncounters()).ToArray();
        

    private List<VolumeProfile> GetVolumeProfilesFromEncounters()
    {
        List<VolumeProfile> cachedVolumeProfiles = new();
        foreach (var encounter in allEncounters.encounters)
        {
            foreach (var weightedBiome in encounter.weightedBiomes)
            {
                cachedVolumeProfiles.Add(weightedBiome.biomeEncounter.biome.postProcessingProfile);
            }
        }

        // Uses each boss's main encounter biome, in the order GetBossesInOrder returns.
        foreach (var bossData in ConstantsManager.BossDataIndex.GetBossesInOrder())
        {
            cachedVolumeProfiles.Add(bossData.mainEncounter.biome.postProcessingProfile);
        }

        return cachedVolumeProfiles;
    }
}
