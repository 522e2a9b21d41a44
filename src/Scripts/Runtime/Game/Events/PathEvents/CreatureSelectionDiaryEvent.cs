/*
 * Gives the player a creature taken from creatureChoices, each built with its planned mutations
 * already applied, and adds it to the deck. With more than one entry the player must pick one
 * through RequestObligatoryCardChoice. With a single entry the creature is shown as newly added
 * and put straight into the deck.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class CreatureSelectionDiaryEvent : AbstractDiaryEventBehaviour
{
    [System.Serializable]
    public struct CreaturesAndMutations
    {
        public CreatureScriptableObject creature;
        public BiomeEncounterScriptableObject.PlannedMutations mutations;
    }

    public LocalizedString selectTitle;
    public LocalizedString takeCreatureChoice;

    public List<CreaturesAndMutations> creatureChoices = new List<CreaturesAndMutations>();


    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // These settings are built before the choice but used only in the branch with several
        // creatures. The single choice requested next only advances the event, and its index is
        // not read.
        var cardSelectionSettings = new DisplayScripts.CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            allowCancel = true,
            title = selectTitle.GetLocalizedString(),
        };

        // Get the initial player choice
        var _playerChoice = await RequestPlayerChoice(new List<DiaryChoice> { new DiaryChoice(takeCreatureChoice) }.ToArray());

        // Step 2: Allow the player to select a creature from the available options
        
        if (creatureChoices.Count > 1)
        {
            // The player must pick one of the generated creatures, and the deck changes only if a
            // non-null creature comes back.
            var finalCreature = await RequestObligatoryCardChoice(cardSelectionSettings, GenerateCreatureInstances());
            // If the player has selected a creature, add it to their deck
            if (finalCreature != null)
            {
                EventAPI.AddCreatureToPlayerDeck(finalCreature);
            }
        }
        else
        {
            // This branch reads index 0, so creatureChoices needs at least one entry.
            var creatureToAdd = GenerateCreatureInstances()[0];
            await EventAPI.ShowNewlyAddedCards(new[] { creatureToAdd });
            EventAPI.AddCreatureToPlayerDeck(creatureToAdd);
        }


        // Complete the event
        await CompleteEvent();
    }
    
    List<CreatureInstance> GenerateCreatureInstances()
    {
        List<CreatureInstance> cardInstances = new List<CreatureInstance>();
        foreach (var creatureChoice in creatureChoices)
        {
            // Every instance is created from the same generator seed and then given its planned
            // mutations before being offered.
            var card = new CreatureInstance(creatureChoice.creature, seededNumberGenerator.Seed);
            var plannedMutation = creatureChoice.mutations;
            plannedMutation.ApplyMutationsToCreature(card);
            cardInstances.Add(card);
        }
        return cardInstances;
    }
}
