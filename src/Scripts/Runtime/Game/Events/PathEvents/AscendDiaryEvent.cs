using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class AscendDiaryEvent : AbstractDiaryEventBehaviour
{
    [System.Serializable]
    public class AscendedCreaturesPair
    {
        public CreatureScriptableObject originalCreature;
        public CreatureScriptableObject ascendedCreature;
    }

    public LocalizedString getCardChoice;
    public LocalizedString leaveChoice;
    public LocalizedString ascensionCompleteTitle;

    public DiaryEventScriptableObject fallbackEvent;

    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // Get the initial player choice
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice>
            { new DiaryChoice(getCardChoice), new DiaryChoice(leaveChoice) }.ToArray());

        // Loop continuously until the player leaves the event
        while (playerChoice == 0)
        {
            // Step 1: Allow the player to select a card
            if (await AscendCreature())
            {
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.BeetleEvolution);
                break;
            }
            // If player cancels, re-show event choices from the beginning
            playerChoice = await RepeatLastPlayerChoice();
        }

        // Complete the event when the player leaves
        await CompleteEvent();
    }

    /// <summary>
    /// Allows the player to select a creature to ascend (replace with its ascended version).
    /// </summary>
    private async Task<bool> AscendCreature()
    {
        var playerCreatures = GetPlayerCreaturesThatCanAscend();
        var cardsFound = await EventAPI.AskForCardSelection(playerCreatures,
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

        var creatureToAscend = cardsFound.FirstOrDefault();
        if (creatureToAscend == null)
        {
            return false;
        }
        {
            // Step 1: Create a new instance of the ascended version
            var ascendedCreature = new CreatureInstance(
                GetAscendedVersion(creatureToAscend.CreatureData),
                null
            );

            // Move all mutations from the original creature to the new instance
            var cloneMutations = creatureToAscend.Mutations.ToList();
            foreach (AbstractMutation mutation in cloneMutations)
            {
                ascendedCreature.Mutations.Add(mutation);
                creatureToAscend.Mutations.Remove(mutation);
                mutation.RefreshMutationOwner(ascendedCreature);
            }

            EventAPI.AddCreatureToPlayerDeck(ascendedCreature);
            EventAPI.RemoveCreatureFromPlayerDeck(creatureToAscend);
            var showCardsTask = EventAPI.ShowCards(ascensionCompleteTitle, new[] { creatureToAscend });
            await UniTask.DelayFrame(2);
            EventAPI.GetCreatureCardDisplayerFromSelectionMenu(creatureToAscend)
                .PlayEvolveAnimation(ascendedCreature);

            await showCardsTask;
            // Return true to indicate that the ascension was successful
            return true;
        }
    }

    private List<CreatureInstance> GetPlayerCreaturesThatCanAscend()
    {
        var playerCreatures = new List<CreatureInstance>();
        foreach (CreatureInstance creatureInstance in RunManager.Instance.PlayerCreatures)
        {
            CreatureScriptableObject ascendedVersion =
                ConstantsManager.BattleConfig.evolutionDatabase.GetAscendedVersion(creatureInstance.CreatureData,
                    EvolutionDatabaseScriptableObject.EvolutionType.GoldenBeetle);
            if (ascendedVersion != null)
            {
                playerCreatures.Add(creatureInstance);
            }
        }
        return playerCreatures;
    }

    /// <summary>
    /// Retrieves the ascended version of a given creature.
    /// </summary>
    public CreatureScriptableObject GetAscendedVersion(CreatureScriptableObject original)
    {
        return ConstantsManager.BattleConfig.evolutionDatabase.GetAscendedVersion(original,
            EvolutionDatabaseScriptableObject.EvolutionType.GoldenBeetle);
    }

    /// <summary>
    /// Checks if the player has at least one creature that can be ascended.
    /// </summary>
    public bool CanAscendPlayerCreatures()
    {
        return GetPlayerCreaturesThatCanAscend().Count > 0;
    }

    public override float GetWeightMultiplier()
    {
        CreatureScriptableObject lumiData = ConstantsManager.BattleConfig.lumi;
        bool startersLumiAndContainsAscendedLumi = RunManager.Instance.selectedStarter.CreatureData == lumiData &&
                                                   RunManager.Instance.PlayerCreatures.Any(c =>
                                                       c.CreatureData == lumiData);
        if (startersLumiAndContainsAscendedLumi)
        {
            return 25;
        }
        return base.GetWeightMultiplier();
    }
}
