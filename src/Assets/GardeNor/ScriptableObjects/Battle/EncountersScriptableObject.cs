using System;
using System.Collections.Generic;
using UnityEngine;

// The encounters of a run, in order; each can be one of several biome encounters
[CreateAssetMenu(fileName = "Encounters", menuName = "ScriptableObjects/Encounters/Encounters", order = 1)]
public class EncountersScriptableObject : ScriptableObject
{
    [Serializable]
    public class WeightedBiome
    {
        public BiomeEncounterScriptableObject biomeEncounter;
        [Min(0)] public float weight = 1;
    }

    [Serializable]
    public class Encounter
    {
        public List<WeightedBiome> weightedBiomes = new List<WeightedBiome>();
    }

    public List<Encounter> encounters = new List<Encounter>();
}
