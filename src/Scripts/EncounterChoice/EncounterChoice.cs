/*
 * Holds one encounter option and builds a plain-text summary of it. The option has its enemies,
 * optional boss phases, reward items, an optional diary event and the zero-based battle number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EncounterChoice
{
    public List<CreatureInstance> enemies;
    public List<PlayerState.BossPhase> bossPhases;
    /// <summary>
    /// Not serialized with the rest of the choice; it has to be set again after deserialization
    /// before EncounterDescription is read.
    /// </summary>
    [NonSerialized]
    public BiomeEncounterScriptableObject encounterData;
    public List<ItemInstance> items;
    public DiaryEventInstance diaryEvent;
    public int battleNumber;

    public EncounterChoice(List<CreatureInstance> enemies, List<PlayerState.BossPhase> bossPhases, BiomeEncounterScriptableObject encounterData, List<ItemInstance> items, DiaryEventInstance diaryEvent, int battleNumber)
    {
        this.enemies = enemies;
        this.bossPhases = bossPhases;
        this.encounterData = encounterData;
        this.items = items;
        this.diaryEvent = diaryEvent;
        this.battleNumber = battleNumber;
    }
    
    /// <summary>
    /// Builds rich-text lines: the bold biome name, then one line per enemy and a --- separator.
    /// One line per item and another separator follow, and the diary event name comes last if there
    /// is one.
    /// </summary>
    public string EncounterDescription
    {
        get
        {
            string description = $"<b>{encounterData.biome.name}</b>" + "\n";
            foreach (var enemy in enemies)
            {
                description += $"{enemy.CreatureName}" + "\n";
            }
            description += "---" + "\n";
            foreach (var item in items)
            {
                description += $"{item.ItemName}" + "\n";
            }
            description += "---" + "\n";
            if (diaryEvent != null)
            {
                description += $"{diaryEvent.EventData.name}" + "\n";
            }
            return description;
        }
    }
}
