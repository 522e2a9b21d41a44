using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "EvolutionDatabase", menuName = "ScriptableObjects/Misc/Evolution Database", order = 1)]
public class EvolutionDatabaseScriptableObject : ScriptableObject
{
    // What makes a creature ascend: the golden beetle event, the silver beetle talent, a move
    public enum EvolutionType
    {
        GoldenBeetle,
        SilverBeetle,
        Other
    }

    [Serializable]
    public class Evolution
    {
        public CreatureScriptableObject original;
        public CreatureScriptableObject ascended;
        public EvolutionType evolutionType;
    }

    [SerializeField] private List<Evolution> evolutions = new List<Evolution>();

    // Null when the creature has no ascended version for that kind of evolution
    public CreatureScriptableObject GetAscendedVersion(CreatureScriptableObject original, EvolutionType evolutionType)
    {
        return evolutions.Find(evolution => evolution.original == original && evolution.evolutionType == evolutionType)?.ascended;
    }
}
