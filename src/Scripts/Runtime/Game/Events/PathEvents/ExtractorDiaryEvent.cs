/*
 * Lets the player kill a creature that has at least one talent or attack in exchange for one
 * essence made from them. PlayEventInternal shows the opening messages, then loops between the
 * extract-or-leave choice and ExtractEssence until an essence is taken or the player leaves.
 * ExtractEssence asks for a creature and confirms through a cancel/kill window. It then builds one
 * essence per talent and attack and lets the player keep one. It also records the creature and
 * essence names that the closing messages display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using Random = System.Random;

public class ExtractorDiaryEvent : AbstractDiaryEventBehaviour
{
    public List<LocalizedString> messagesBeforeExtraction = new List<LocalizedString>();
    public List<LocalizedString> messagesAfterExtraction = new List<LocalizedString>();

    public LocalizedString extractionChoice;
    public LocalizedString leaveChoice;
    public LocalizedString proceedChoice;
    public LocalizedString warningTitle;
    public LocalizedString sacrificeWarning;

    public LocalizedString killOption;
    public LocalizedString cancelOption;
    /// <summary>
    /// Default names for the closing messages, which ExtractEssence overwrites on success.
    /// </summary>
    private string killedCreatureName = "creature";
    private string obtainedEssenceName = "essence";


    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in messagesBeforeExtraction)
        {
            await ShowText(message);
        }

        // This local shadows the field of the same name: this.extractionChoice is the label, while
        // extractionChoice is the picked index.
        var extractionChoice = await RequestPlayerChoice(
            new List<DiaryChoice> { new DiaryChoice(this.extractionChoice), new DiaryChoice(leaveChoice) }.ToArray());
        Debug.Log($"Last choice: {latestSelectedChoice}");
        if (extractionChoice == 0)
        {
            // Loop continuously until the player leaves the event
            while (true)
            {
                // A true result means the creature was removed and the essence added, so the
                // choice buttons are blocked and the loop ends.
                if (extractionChoice == 0 && await ExtractEssence())
                {
                    BlockLatestButtonChoices();
                    break;
                }

                // Leave was picked after a cancelled extraction.
                if (extractionChoice == 1)
                {
                    break;
                }

                // If player cancels, re-show event choices from the beginning
                extractionChoice = await RepeatLastPlayerChoice();
            }

            // Still 0 only when the loop ended on a successful extraction.
            if (extractionChoice == 0)
            {
                await UniTask.Delay(10);
                // Play all event messages
                foreach (var message in messagesAfterExtraction)
                {
                    SetLocalizedStringVariable(message, "creature", killedCreatureName);
                    SetLocalizedStringVariable(message, "reward", obtainedEssenceName);
                    await ShowText(message);
                }
                // Waits for the proceed choice before leaving.
                await RequestPlayerChoice(new List<DiaryChoice> { new DiaryChoice(proceedChoice) }.ToArray());
                Leave();
            }
        }
        // Covers leave both at the first choice and after cancelling back into the loop.
        if (extractionChoice == 1)
        {
            Debug.Log($"Last choice: {latestSelectedChoice}");
            Leave();
        }
    }

    private async Task<bool> ExtractEssence()
    {
        List<CreatureInstance> availableCreatures = new List<CreatureInstance>();
        // Only creatures with at least one talent or attack can yield an essence.
        availableCreatures = EventAPI.GetPlayerCreatures().FindAll(x => (x.TalentInstances.Count > 0 || x.AttackInstances.Count > 0));
        var selectionMenu = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = "Kill a creature to get its Talent or Attack",
        };
        var selectedCreatures = await EventAPI.AskForCardSelection(availableCreatures, selectionMenu);
        var selectedCreature =selectedCreatures.FirstOrDefault();
        if (selectedCreature == null)
        {
            return false;
        }
        SetLocalizedStringVariable(sacrificeWarning, "creature", selectedCreature.CreatureName);
        SetLocalizedStringVariable(sacrificeWarning, "damage", 999.ToString());
        var windowChoice = await WindowManager.DisplayWindowSelection(warningTitle, sacrificeWarning, ModalWindowBehaviour.StampType.Attention,
            new LocalizedString[]
            {
                cancelOption, killOption
            });
        // Choosing cancel, or any result other than killOption, returns false with nothing
        // changed.
        if (windowChoice != killOption)
        {
            return false;
        }

        // Builds one essence per talent and one per attack. Example: a creature with 2 talents and
        // 1 attack yields 3 to choose from.
        List<ItemInstance> collectedEssences = new List<ItemInstance>();
        foreach (var talentInstance in selectedCreature.TalentInstances)
        {
            ItemInstance talentEssence = EventAPI.GenerateTalentEssence(talentInstance);
            collectedEssences.Add(talentEssence);
        }
        foreach (var attackInstance in selectedCreature.AttackInstances)
        {
            ItemInstance attackEssence = EventAPI.GenerateAttackEssence(attackInstance);
            collectedEssences.Add(attackEssence);
        }

        var selectionMenu2 = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = "Choose an essence to keep",
        };
        await UniTask.NextFrame();
        var chosenEssences = await EventAPI.AskForCardSelection(collectedEssences, selectionMenu2);
        var chosenEssence =chosenEssences.FirstOrDefault();
        // Inventory and deck change only here, after an essence is picked. With no pick the
        // creature stays and false is returned.
        if (chosenEssence != null)
        {
            RunManager.Instance.PlayerItems.Add(chosenEssence);
            RunManager.Instance.PlayerCreatures.Remove(selectedCreature);
            killedCreatureName = selectedCreature.CreatureName;
            var essenceData = chosenEssence.ItemEffect as EssenceItemEffect;
            // The name comes from the attack or the talent the essence infuses, depending on its
            // type.
            obtainedEssenceName = essenceData.essenceType == EssenceItemEffect.EssenceType.Attack
                ? essenceData.attackToInfuse.AttackName : essenceData.talentToInfuse.TalentName;
            return true;
        }
        return false;
    }

    private async void Leave()
    {
        await CompleteEvent();
    }
}
