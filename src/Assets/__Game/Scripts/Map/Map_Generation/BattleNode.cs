using System.Collections.Generic;
using UnityEngine;

// A node of the map that holds a battle: one of the biomes of the run's encounter at its depth, drawn by weight
public class BattleNode : AbstractMapNode
{
    public int encounterNumber;
    public BiomeEncounterScriptableObject biomeEncounter;

    public BiomeSettingsScriptableObject BiomeSettings => biomeEncounter.biome;

    public BattleNode(int encounterNumber, SeededNumberGenerator seededNumberGenerator)
    {
        this.encounterNumber = encounterNumber;
        icon = ConstantsManager.BattleConfig.battleMapNodeIcon;
        List<EncountersScriptableObject.Encounter> encounters = ConstantsManager.BattleConfig.encounters.encounters;
        biomeEncounter = encounters[Mathf.Clamp(encounterNumber, 0, encounters.Count - 1)].weightedBiomes
            .GetRandomWeightedElementWithSeed(seededNumberGenerator, biome => biome.weight).biomeEncounter;
    }
}
