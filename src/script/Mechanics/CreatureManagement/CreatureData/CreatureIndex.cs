/*
 * Index of creature assets, filtered by exact danger level or bestiary category into new lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "CreatureIndex", menuName = "ScriptableObjects/Indexes/Creature Index")]
public class CreatureIndex : AbstractIndex<CreatureScriptableObject>
{
    public List<CreatureScriptableObject> GetCreaturesByDangerLevel(int dangerLevel)
    {
        // Exact match only; a level that no creature has gives an empty list.
        return objectList.Values.Where(creature => creature.DangerLevel == dangerLevel).ToList();
    }

    public List<CreatureScriptableObject> GetCreaturesByBestiaryCategory(BestiaryManager.BestiaryCategory category)
    {
        return objectList.Values.Where(creature => creature.BestiaryCategory == category).ToList();
    }
}
