/*
 * Editor-made asset for one boss fight: the boss creature, the first encounter, ordering and
 * unlock numbers, localized texts and a portrait offset. GetEncounterCreatures follows the
 * encounter chain through nextBossPhase and gathers the boss with every creature in each phase's
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "BossData", menuName = "ScriptableObjects/Boss Data", order = 1)]
public class BossDataScriptableObject : ScriptableObject
{
    public CreatureScriptableObject mainBoss;
    public BiomeEncounterScriptableObject mainEncounter;
    /// <summary>
    /// The sort key that BossDataIndex orders bosses by.
    /// </summary>
    public int order;
    public int levelUnlock;
    public int depth;
    public LocalizedString location;
    public LocalizedString description;
    public bool overrideName;
    public LocalizedString overrideNameString;
    public ImageOffset portraitOffset;
    public List<LocalizedString> diaryMessages = new List<LocalizedString>();
    public LocalizedString diaryFightButton;

    // The boss and every creature its fight can hold, over all its phases
    public List<CreatureScriptableObject> GetEncounterCreatures()
    {
        List<CreatureScriptableObject> creatures = new List<CreatureScriptableObject> { mainBoss };
        for (BiomeEncounterScriptableObject encounter = mainEncounter; encounter != null; encounter = encounter.nextBossPhase)
        {
            creatures.AddRange(encounter.creatureTableReference.value.entries.Select(entry => entry.item));
        }
        // Drops unset entries, including a null mainBoss, and repeats of a creature found in
        // several phases.
        return creatures.Where(creature => creature != null).Distinct().ToList();
    }
}
