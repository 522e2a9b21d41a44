/*
 * One encounter decision: every offered choice snapshotted in list order, plus the selected index
 * stored as given, with no check against the number of choices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SimplifiedEncounterDecision
{
    public List<SimplifiedEncounterChoice> choices = new();
    public int selectedChoiceIndex;
    
    public SimplifiedEncounterDecision(List<EncounterChoice> choices, int selectedChoiceIndex)
    {
        foreach (EncounterChoice choice in choices)
        {
            this.choices.Add(new SimplifiedEncounterChoice(choice));
        }
        
        this.selectedChoiceIndex = selectedChoiceIndex;
    }
}
