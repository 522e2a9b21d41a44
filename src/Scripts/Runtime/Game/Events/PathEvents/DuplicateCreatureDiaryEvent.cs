using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class DuplicateCreatureDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString duplicateCreatureChoice;
    public LocalizedString leave;
    public LocalizedString warning;

    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // Get the initial player choice
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice>
            { new DiaryChoice(duplicateCreatureChoice), new DiaryChoice(leave) }.ToArray());

        // Loop continuously until the player leaves the event
        while (playerChoice == 0)
        {
            // Step 1: Allow the player to select a card
            if (await DuplicateCreature())
            {
                break;
            }

            // If player cancels, re-show event choices from the beginning
            playerChoice = await RepeatLastPlayerChoice();
        }

        // Complete the event when the player leaves
        await CompleteEvent();
    }

    /// <summary>
    /// Allows the player to select a creature to duplicate (the copy receives a random curse).
    /// </summary>
    private async Task<bool> DuplicateCreature()
    {
        List<CreatureInstance> cardsFound = await EventAPI.AskForCardSelection(EventAPI.GetPlayerCreatures(),
            new CardSelectionMenu.MenuSettings()
            {
                allowCancel = true,
                maxNumberOfCards = 1
            });

        // If the player canceled the selection, return false
        if (cardsFound.Count == 0)
        {
            return false;
        }

        var creatureToDuplicate = cardsFound.FirstOrDefault();
        if (creatureToDuplicate == null)
        {
            return false;
        }
        {
            // Step 2: Ask the player for confirmation
            var warningChoice = await WindowManager.DisplayYesNoWarning(warning);
            // If the player declined, return false
            if (!warningChoice)
            {
                return false;
            }
            // Step 3: Apply the duplication to a new clone of the instance

            var clonedCreature = creatureToDuplicate.Clone();
            DiaryEventAPI.AddRandomCurseToCreature(clonedCreature, seededNumberGenerator);
            EventAPI.AddCreatureToPlayerDeck(clonedCreature);
            await EventAPI.ShowCards(null, new[] {creatureToDuplicate, clonedCreature });

            // Return true to indicate that the duplication was successful
            return true;
        }
    }

}
