/*
 * Snapshot of one attack: its data asset name, that asset's danger level, and whether it came from
 * a mutation.
 */
using System;
using UnityEngine;

[Serializable]
public class SimplifiedMove
{
    public string moveName;
    public bool isMutation;
    public int dangerLevel;

    public SimplifiedMove(AttackInstance attack)
    {
        moveName = attack.AttackData.name;
        isMutation = attack.IsFromMutation;
        dangerLevel = attack.AttackData.dangerLevel;
    }
}
