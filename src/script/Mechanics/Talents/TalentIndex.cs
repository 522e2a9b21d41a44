/*
 * Index of talent assets filtered by a danger level range.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "TalentIndex", menuName = "ScriptableObjects/Indexes/Talent Index")]
public class TalentIndex : AbstractIndex<TalentScriptableObject>
{
    // Both bounds included
    public List<TalentScriptableObject> GetTalentsWithDangerLevelInRange(int minDangerLevel, int maxDangerLevel)
    {
        // Min 2 and max 4 keep levels 2, 3 and 4; a min above max gives an empty list.
        return objectList.Values.Where(talent => talent.dangerLevel >= minDangerLevel && talent.dangerLevel <= maxDangerLevel).ToList();
    }
}
