/*
 * Shows the event text and offers fight or leave. Fighting starts the configured battle through
 * DiaryProgressionManager, while leaving completes the event. Creatures and boss phases are both
 * generated from battle using the event's seededNumberGenerator.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class FightDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString fightChoice;
    public LocalizedString leaveChoice;
    public BiomeEncounterScriptableObject battle;
    public bool dontGiveRewards;
    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // Get the initial player choice
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice>
            { new DiaryChoice(fightChoice), new DiaryChoice(leaveChoice)}.ToArray());

        // Only the leave branch calls CompleteEvent here.
        if (playerChoice == 0)
        {
            Fight();
        }
        else
        {
            await CompleteEvent();
        }
        
    }

    void Fight()
    {
        List<CreatureInstance> creatures =
            battle.GenerateCreatures(ConstantsManager.BattleConfig, seededNumberGenerator);
        // With dontGiveRewards set, the selected choice's item list, if it has one, is replaced by
        // an empty list before the encounter starts.
        if (dontGiveRewards)
        {
            if (DiaryProgressionManager.Instance.SelectedChoice?.items != null)
            {
                DiaryProgressionManager.Instance.SelectedChoice.items = new List<ItemInstance>();
            }
        }

        List<PlayerState.BossPhase> bossPhases =
            battle.GenerateBossPhases(ConstantsManager.BattleConfig, seededNumberGenerator);

        DiaryProgressionManager.Instance.StartSpecificEncounter(creatures, bossPhases, battle);
    }
}
