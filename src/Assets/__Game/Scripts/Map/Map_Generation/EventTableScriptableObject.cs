/*
 * Asset listing diary events with weights and depth ranges. GetRandomEvent keeps the entries with
 * a positive weight whose range includes the depth, rolls a seeded float over their total weight
 * and walks the entries, subtracting each weight until the roll falls inside one. Passing the same
 * generator state gives the same event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "EventTable", menuName = "ScriptableObjects/Encounters/Event Table", order = 1)]
public class EventTableScriptableObject : ScriptableObject
{
    [Serializable]
    public class EventTableEntry
    {
        public DiaryEventScriptableObject diaryEvent;
        [Min(0)] public float weight = 1;
        // Depths of the map (both included) where the event can appear
        public int minDepth;
        public int maxDepth = 99;
    }

    public List<EventTableEntry> events = new List<EventTableEntry>();

    public DiaryEventScriptableObject GetRandomEvent(int depth, SeededNumberGenerator seededNumberGenerator)
    {
        // Entries with a weight of 0 or a range that excludes the depth are never picked.
        List<EventTableEntry> candidates = events.FindAll(e => e.weight > 0 && depth >= e.minDepth && depth <= e.maxDepth);
        float totalWeight = 0f;
        candidates.ForEach(e => totalWeight += e.weight);
        // With no candidate the error is logged and null is returned, so callers must handle a
        // missing event.
        if (candidates.Count == 0)
        {
            Debug.LogError($"{name}: no event for depth {depth}");
            return null;
        }

        float roll = seededNumberGenerator.GetRandomFloat(0f, totalWeight);
        foreach (EventTableEntry entry in candidates)
        {
            if (roll < entry.weight)
            {
                return entry.diaryEvent;
            }
            roll -= entry.weight;
        }
        // Reached only when the roll is not below the summed weights, for example a roll equal to
        // the total; the last candidate is used then.
        return candidates[^1].diaryEvent;
    }
}
