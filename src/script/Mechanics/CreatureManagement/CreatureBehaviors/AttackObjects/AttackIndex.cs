/*
 * Index of attack assets with filters on each attack's dangerLevel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "AttackIndex", menuName = "ScriptableObjects/Indexes/Attack Index")]
public class AttackIndex : AbstractIndex<AttackScriptableObject>
{
    public List<AttackScriptableObject> GetAttacksByDangerLevel(int dangerLevel)
    {
        // A range of one level, e.g. 3 to 3.
        return GetAttacksWithDangerLevelInRange(dangerLevel, dangerLevel);
    }

    // Both bounds included
    public List<AttackScriptableObject> GetAttacksWithDangerLevelInRange(int minDangerLevel, int maxDangerLevel)
    {
        // A new list each call; a min above max gives an empty one.
        return objectList.Values.Where(attack => attack.dangerLevel >= minDangerLevel && attack.dangerLevel <= maxDangerLevel).ToList();
    }
}
