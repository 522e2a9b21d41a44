/*
 * Wraps a weighted item table and draws one entry with Unity's global random, skipping blacklisted
 * items and zero weights.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemTableReference
{
    public GenericTable<ItemScriptableObject> value = new GenericTable<ItemScriptableObject>();

    // Weighted pick among the entries whose item is not blacklisted; null when none is left
    public GenericTable<ItemScriptableObject>.EncounterTableEntry GetRandomEntryWithBlacklist(List<ItemScriptableObject> blacklist)
    {
        List<GenericTable<ItemScriptableObject>.EncounterTableEntry> candidates =
            value.entries.FindAll(entry => entry.Weight > 0 && !blacklist.Contains(entry.item));
        float totalWeight = 0f;
        candidates.ForEach(entry => totalWeight += entry.Weight);
        float roll = UnityEngine.Random.Range(0f, totalWeight);
        foreach (GenericTable<ItemScriptableObject>.EncounterTableEntry entry in candidates)
        {
            // Example: weights 1 and 3 total 4; a roll of 2.5 passes the first, leaves 1.5, and
            // returns the second.
            if (roll < entry.Weight)
            {
                return entry;
            }
            roll -= entry.Weight;
        }
        // Catches a roll equal to the total, which Random.Range can return; null when nothing is
        // left.
        return candidates.Count > 0 ? candidates[^1] : null;
    }
}
