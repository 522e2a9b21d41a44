/*
 * Serializable list of constraints, stored by reference so each subclass keeps its own fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ListConstraintsReference
{
    [SerializeReference]
    public List<BiomeEncounterScriptableObject.Constraint> value = new List<BiomeEncounterScriptableObject.Constraint>();
}
