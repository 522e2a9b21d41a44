/*
 * Debug actions for a run: play diary events in turn, grant creatures, items and essence items,
 * and change XP, level, discovered creatures, the chosen boss and the encounter index. Item grants
 * all pass through GiveItemInstance, which adds to the run inventory and saves when a RunManager
 * exists, and otherwise adds straight to player 1 of the scene's battle. XP and level changes save
 * to disk and then log the new level. The two index fields keep their values between calls, so
 * repeated event tests step through their tables.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;


public class DebugDeck : MonoBehaviour
{
    /// <summary>
    /// Template for both the talent and the attack mutagen; its item effect must be an
    /// EssenceItemEffect, since both give methods cast to that type.
    /// </summary>
    public ItemScriptableObject talentMutagen;
    
    /// <summary>
    /// List of events to test
    /// </summary>
    public DiaryEventScriptableObject eventScriptableObject;
    /// <summary>
    /// Next positions in the event table and in the tutorial list; each wraps to 0 once it reaches
    /// its list's length.
    /// </summary>
    public int sequentialEventIndex;
    public int sequentialTutorialEventIndex;

    private void TestSpecifiedEvent()
    {
        // The null-conditional call makes this do nothing when no DiaryEventManager exists.
        DiaryEventManager.Instance?.DebugTestEvent(eventScriptableObject);
    }

    private void TestNextEvent()
    {
        // The bound is checked before indexing: with 4 entries, an index of 4 resets to 0, entry 0
        // is tested, and the index becomes 1.
        if (sequentialEventIndex >= DiaryProgressionManager.Instance.diaryEventTable.eventTableEntries.Count)
        {
            sequentialEventIndex = 0;
        }
        
        var eventScriptableObjects = DiaryProgressionManager.Instance.diaryEventTable.eventTableEntries;
        DiaryEventScriptableObject eventToTest = eventScriptableObjects[sequentialEventIndex].eventScriptableObject;
        DiaryEventManager.Instance?.DebugTestEvent(eventToTest);
        
        sequentialEventIndex++;
    }
    
    private void TestNextTutorialEvent()
    {
        if (sequentialTutorialEventIndex >= DiaryProgressionManager.Instance.diaryEventTable.tutorialEvents.Count)
        {
            sequentialTutorialEventIndex = 0;
        }
        
        var eventScriptableObjects = DiaryProgressionManager.Instance.diaryEventTable.tutorialEvents;
        DiaryEventScriptableObject eventToTest = eventScriptableObjects[sequentialTutorialEventIndex];
        DiaryEventManager.Instance?.DebugTestEvent(eventToTest);
        
        sequentialTutorialEventIndex++;
    }

    private void GiveRandomCreature()
    {
        // Picks uniformly among every creature in the creature index.
        CreatureScriptableObject randomCreature = ConstantsManager.CreatureIndex.objectList.Values.ToArray().ToList().GetRandomElement();
        
        GiveCreature(randomCreature);
    }
    
    private void GiveCreature(CreatureScriptableObject creature)
    {
        var creatureInstance = new CreatureInstance(creature);
        // Added to the run's creature list without saving to disk, unlike item grants.
        RunManager.Instance.PlayerCreatures.Add(creatureInstance);
        Debug.Log("<color=green>Gave " + creature.CreatureName + " to player</color>");
    }

    private void GiveItem(ItemScriptableObject item)
    {
        var itemInstance = new ItemInstance(item);
        GiveItemInstance(itemInstance);
    }
    
    private void GiveItemInstance(ItemInstance itemInstance)
    {
        // With a run active, the item joins the run inventory and is saved; with no run, it is
        // added to player 1 in the scene's BattleManager instead.
        if (RunManager.Instance != null)
        {
            RunManager.Instance.PlayerItems.Add(itemInstance);
            SaveManager.SaveToDisk();
        }
        else
        {
            var battleManager = FindFirstObjectByType<BattleManager>();
            battleManager.AddItem(itemInstance, battleManager.BattleState.Player1State);
        }
        Debug.Log("<color=green>Gave " + itemInstance.ItemName + " to player and saved</color>");
    }
    
    private void GiveTalentMutagen(TalentScriptableObject talentScriptableObject)
    {
        ItemInstance talentMutagenInstance = new ItemInstance(talentMutagen);
        // Each call builds a new instance from the template and sets that instance's effect to
        // talent essence, carrying the given talent.
        EssenceItemEffect essenceItemEffect = (EssenceItemEffect) talentMutagenInstance.ItemEffect;
        essenceItemEffect.essenceType = EssenceItemEffect.EssenceType.Talent;
        essenceItemEffect.talentToInfuse = new TalentInstance(talentScriptableObject, null, true);
        
        GiveItemInstance(talentMutagenInstance);
        Debug.Log("<color=green>Gave " + talentScriptableObject.TalentName + " to player</color>");
    }
    
    private void GiveAttackMutagen(AttackScriptableObject move)
    {
        ItemInstance talentMutagenInstance = new ItemInstance(talentMutagen);
        EssenceItemEffect essenceItemEffect = (EssenceItemEffect) talentMutagenInstance.ItemEffect;
        // Same template as the talent mutagen, switched to attack essence and carrying the given
        // move.
        essenceItemEffect.essenceType = EssenceItemEffect.EssenceType.Attack;
        essenceItemEffect.attackToInfuse = new AttackInstance(move, null, true);
        
        GiveItemInstance(talentMutagenInstance);
        Debug.Log("<color=green>Gave " + move.AttackName + " to player</color>");
    }

    private void GiveXp(int xpAmount)
    {
        // Adds XP with a null second argument, then saves and logs the resulting level.
        XpManager.GainXp(xpAmount, null);
        SaveManager.SaveToDisk();
        PrintLevel();
    }

    private void SetLevel(int level)
    {
        XpManager.ForceSetLevel(level);
        SaveManager.SaveToDisk();
        PrintLevel();
    }
    private void PrintLevel()
    {
        // Logs as "Current Level: L (xp / required)", where required is the XP needed to level up
        // from the current level.
        Debug.Log("Current Level: " + XpManager.CurrentLevel +
                  " (" + XpManager.CurrentExperience + " / " + XpManager.GetXpRequiredToLevelUp(XpManager.CurrentLevel) + ")");
    }

    private void DiscoverCreature(CreatureScriptableObject creature)
    {
        UnlockablesManager.DiscoverCreature(creature);
    }

    private void SetBossToFight(BossDataScriptableObject bossData)
    {
        // Only sets the static selection; nothing is saved here.
        BossSelectionMenu.SelectedBoss = bossData;
    }

    private void SetEncounterIndex(int encounterIndex)
    {
        // Changes the index on the live DiaryProgressionManager without saving; ForceSave can
        // write it out afterwards.
        DiaryProgressionManager.Instance.currentEncounterIndex = encounterIndex;
    }
    
    private void ForceSave()
    {
        SaveManager.SaveToDisk();
    }
}
