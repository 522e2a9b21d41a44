/*
 * Snapshot of one talent: its data asset name, that asset's danger level, and whether it came from
 * a mutation.
 */
using System;
using UnityEngine;

[Serializable]
public class SimplifiedTalent
{
    public string talentName;
    public bool isMutation;
    public int dangerLevel;

    public SimplifiedTalent(TalentInstance talent)
    {
        talentName = talent.TalentData.name;
        isMutation = talent.IsFromMutation;
        dangerLevel = talent.TalentData.dangerLevel;
    }
}
