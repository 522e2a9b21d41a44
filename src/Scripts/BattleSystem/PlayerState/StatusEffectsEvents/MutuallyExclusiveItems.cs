/*
 * Groups attacks and talents, each with a probability, next to a separate exclusiveItems list.
 * GetExcludedAttacks reads only exclusiveItems: if any entry is among the selected talents or
 * attacks it returns every attack in that list, selected ones included; otherwise it returns an
 * empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class MutuallyExclusiveItems
{
    [SerializeField] private List<ItemProbability<AttackScriptableObject>> attacks = new List<ItemProbability<AttackScriptableObject>>();
    [SerializeField] private List<ItemProbability<TalentScriptableObject>> talents = new List<ItemProbability<TalentScriptableObject>>();
    public List<ScriptableObject> exclusiveItems = new List<ScriptableObject>();
    
        
    public MutuallyExclusiveItems(List<ItemProbability<AttackScriptableObject>> attacks, List<ItemProbability<TalentScriptableObject>> talents)
    {
        this.attacks = attacks;
        this.talents = talents;
    }
    
    /// <summary>
    /// Gathers the attack and talent assets, without their probabilities, into one untyped
    /// sequence.
    /// </summary>
    private IEnumerable GetAllItems()
    {
        var allItems = new List<ScriptableObject>();
        allItems.AddRange(attacks.Select(x => x.item));
        allItems.AddRange(talents.Select(x => x.item));
        return allItems;
    }

    internal IEnumerable<AttackScriptableObject> GetExcludedAttacks(IEnumerable<TalentScriptableObject> selectedTalents, IEnumerable<AttackScriptableObject> selectedAttacks)
    {
        if (exclusiveItems.Any(x => selectedTalents.Contains(x) || selectedAttacks.Contains(x)))
        {
            // Example: with talent T and attacks A and B listed, selecting T yields A and B.
            return exclusiveItems.Where(x => x is AttackScriptableObject).Cast<AttackScriptableObject>();
        }
        return new List<AttackScriptableObject>();
    }
}
