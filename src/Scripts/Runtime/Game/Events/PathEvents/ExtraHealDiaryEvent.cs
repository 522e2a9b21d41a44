/*
 * Lets the player spend a pool of healAmount one-point heals across their creatures, with one card
 * pick per point. ShowHealSelection calls itself after each heal until the pool is spent.
 * currentHealGiven carries the count across those calls and across repeated choices in
 * PlayEventInternal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class ExtraHealDiaryEvent : AbstractDiaryEventBehaviour
{
    [SerializeField]
    private int healAmount = 5;

    public LocalizedString giveHealChoice;
    public LocalizedString leaveChoice;
    public LocalizedString selectCreatureToHealTitle;
    private int currentHealGiven;

    protected override async UniTask PlayEventInternal()
    {
        for (int i = 0; i < eventMessages.Count; i++)
        {
            await ShowText(eventMessages[i]);
        }

        // Reset before any choice so each play starts with the full pool.
        currentHealGiven = 0;
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice> { new DiaryChoice(giveHealChoice), new DiaryChoice(leaveChoice) }.ToArray());

        while (playerChoice == 0)
        {
            if (await ShowHealSelection())
            {
                await UniTask.Delay(500);
                EventAPI.CloseCardSelectionMenu();
                break;
            }
            playerChoice = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    async Task<bool> ShowHealSelection()
    {
        // The pool is already spent, for example after the player came back through
        // RepeatLastPlayerChoice.
        if (currentHealGiven >= healAmount)
        {
            return true;
        }
        // The title shows the points left, so with healAmount 5 and 2 given it reads 3.
        SetLocalizedStringVariable(selectCreatureToHealTitle, "hp", (healAmount - currentHealGiven).ToString());
        var selectionMenu = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = selectCreatureToHealTitle.GetLocalizedString(),
            dontCloseMenuOnSelection = false
        };
        await UniTask.NextFrame();
        var healedEssences =
            await EventAPI.AskForCardSelection(GetPlayerHealableCreatures(), selectionMenu);
        var healedCreature = healedEssences.FirstOrDefault();
        if (healedCreature != null)
        {
            // Picking a creature at full health stops the chain and returns to the event choice,
            // keeping the points already given.
            if (healedCreature.CurrentHealth == healedCreature.MaxHealth)
            {
                return false;
            }
            EventAPI.Heal(healedCreature, 1);
            currentHealGiven++;
            // Short-circuits once the pool is spent. Otherwise it opens the next pick, and that
            // pick's result becomes this one's.
            return currentHealGiven >= healAmount || await ShowHealSelection(); // Ensure it keeps ticking
        }
        return false;
    }

    List<CreatureInstance> GetPlayerHealableCreatures()
    {
        return EventAPI.GetPlayerCreatures();
    }
}
