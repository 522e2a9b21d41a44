/*
 * Gives the player a fresh copy of a species already in their party. The player picks a creature
 * whose data is in the DangerLevel bestiary category and is not banned. A cancel repeats the last
 * choice, and the leave option ends the event at once. The new instance is built from the species
 * data, given a chance of a natural mutation from the event seed, shown, and added to the deck.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Linq;
using System.Threading.Tasks;

public class ReinforcementsDiaryEvent : AbstractDiaryEventBehaviour
{
    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString selectCreatureChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString leaveChoice;

    /// <summary>
    /// Set by SelectCreature and read after the loop; only its species is used, and the chosen
    /// creature itself is left unchanged.
    /// </summary>
    CreatureInstance creatureChosen = null;

    protected override async UniTask PlayEventInternal()
    {
        creatureChosen = null;

        foreach (var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        // 0 opens the creature picker and 1 leaves.
        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(selectCreatureChoice), new DiaryChoice(leaveChoice));

        while (true)
        {
            if (playerChoiceIndex == 0)
            {
                if (await SelectCreature()) break;
            }
            else
            {
                // Leaving completes the event and returns, so the copy code below never runs with
                // a null creatureChosen.
                await CompleteEvent();
                return;
            }

            playerChoiceIndex = await RepeatLastPlayerChoice();
        }

        var newCreature = GetNewCreatureOfSpecies(creatureChosen.CreatureData);

        await EventAPI.ShowNewlyAddedCards(newCreature);

        EventAPI.AddCreatureToPlayerDeck(newCreature);
        await CompleteEvent();
    }

    private async Task<bool> SelectCreature()
    {
        var playerCreatures = this.GetNonSpecialPlayerCreatures();

        var creaturesSelectedForTransformation = await EventAPI.AskForCardSelection(playerCreatures, new CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 1
        });

        // Zero selected cards means the picker was cancelled.
        if (creaturesSelectedForTransformation.Count == 0)
        {
            return false;
        }

        var selectedCreature = creaturesSelectedForTransformation.FirstOrDefault();

        if (selectedCreature == null)
        {
            return false;
        }

        this.creatureChosen = selectedCreature;

        return true;
    }

    private System.Collections.Generic.List<CreatureInstance> GetNonSpecialPlayerCreatures()
    {
        // Keeps only creatures from the DangerLevel bestiary category that are not banned, so
        // creatures of other categories cannot be copied.
        return EventAPI.GetPlayerCreatures()
            .Where(c => c.CreatureData.BestiaryCategory == BestiaryManager.BestiaryCategory.DangerLevel && !c.CreatureData.isBanned)
            .ToList();
    }

    private CreatureInstance GetNewCreatureOfSpecies(CreatureScriptableObject species)
    {
        var newCreatureInstance = new CreatureInstance(species);
        // Passes the generator's Seed value instead of drawing a number from the generator.
        EventAPI.ApplyNaturalMutationChance(newCreatureInstance, this.seededNumberGenerator.Seed);
        return newCreatureInstance;
    }
}
