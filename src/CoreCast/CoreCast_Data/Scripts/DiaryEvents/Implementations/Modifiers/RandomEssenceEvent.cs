/*
 * Offers the player one essence from a freshly rolled set of talent or attack essences near the
 * party's highest danger level. PlayEventInternal rolls the set first, shows the event text, then
 * reopens the card picker until a card is taken. GenerateRandomEssences draws from the talent and
 * attack indexes with the event's seeded generator. The rolled list is kept in a field, so every
 * retry of the picker shows the same cards.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class RandomEssenceEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Width of the danger window: with a highest danger level of 2 and a delta of 1, the index
    /// queries receive the range 2 to 3.
    /// </summary>
    public int dangerLevelDelta = 1;
    /// <summary>
    /// How many essences GenerateRandomEssences puts in the offer.
    /// </summary>
    public int numberOfChoices = 3;

    [SerializeField]
    private List<ItemInstance> randomEssencesToChoose = new List<ItemInstance>();

    [SerializeField]
    public UnityEngine.Localization.LocalizedString selectEssenceChoice;

    [SerializeField]
    public UnityEngine.Localization.LocalizedString selectEssenceTitle;

    protected override async UniTask PlayEventInternal()
    {
        // Rolled once, before the retry loop, so a retry reuses this offer instead of drawing new
        // random values.
        this.randomEssencesToChoose = GenerateRandomEssences();

        foreach (var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        await RequestPlayerChoice(new DiaryChoice(selectEssenceChoice));

        // The picker has no cancel flag set; a null first result sends the player back through the
        // last choice and then into the picker again.
        while(!await ShowRandomEssencesSelection())
        {
            await RepeatLastPlayerChoice();
        } 

        await CompleteEvent();
    }

    private async Task<bool> ShowRandomEssencesSelection()
    {
        var cardSelectionSettings = new DisplayScripts.CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = this.selectEssenceTitle.GetLocalizedString()
        };

        await UniTask.NextFrame();

        // FirstOrDefault yields null when nothing was picked, and this method then reports false.
        var selectedEssence = (await EventAPI.AskForCardSelection(this.randomEssencesToChoose, cardSelectionSettings)).FirstOrDefault();

        if (selectedEssence != null)
        {
            EventAPI.AddItemToPlayerInventory(selectedEssence);
            return true;
        }

        return false;
    }

    private List<ItemInstance> GenerateRandomEssences()
    {
        var randomEssences = new List<ItemInstance>();
        var playerDangerLevel = EventAPI.GetHighestDangerLevelFromPlayerCreatures();

        // One roll above 0.5 makes the first slot a talent; later slots keep the same kind and
        // switch only when that kind's pool runs empty.
        bool nextEssenceIsTalent = this.seededNumberGenerator.GetRandomFloat(0, 1) > .5f;

        // Holds the assets already offered, so no talent or attack appears twice in one offer.
        var generatedEssencesScriptableObjects = new List<ScriptableObject>();

        for (int i = 0; i < this.numberOfChoices; i++)
        {
            if (nextEssenceIsTalent)
            {
                var possibleTalents = ConstantsManager.TalentIndex.GetTalentsWithDangerLevelInRange(playerDangerLevel, playerDangerLevel + this.dangerLevelDelta);

                possibleTalents = possibleTalents.Where(t => !generatedEssencesScriptableObjects.Contains(t)).ToList();

                // prevent the generation of curses
                possibleTalents = possibleTalents.Where(t => t.TalentCategory != TalentScriptableObject.TalentType.Curse).ToList();

                // When no talent is left, the kind switches to attacks and i-- retries the same
                // slot, so the offer still reaches numberOfChoices entries.
                if(possibleTalents.Count == 0)
                {
                    nextEssenceIsTalent = false;
                    i--;
                    continue;
                }

                // Weighted pick by randomnessWeight, where a higher weight makes an entry more
                // likely.
                var selectedTalent = possibleTalents.GetRandomWeightedElementWithSeed(this.seededNumberGenerator, x => x.randomnessWeight);

                randomEssences.Add(EventAPI.GenerateTalentEssence(selectedTalent));
                generatedEssencesScriptableObjects.Add(selectedTalent);
            }
            else
            {
                var possibleAttacks = ConstantsManager.AttackIndex.GetAttacksWithDangerLevelInRange(playerDangerLevel, playerDangerLevel + this.dangerLevelDelta);
                possibleAttacks = possibleAttacks.Where(a => !generatedEssencesScriptableObjects.Contains(a)).ToList();

                // Mirrors the talent case: an empty attack pool switches to talents and retries
                // the slot.
                if(possibleAttacks.Count == 0)
                {
                    nextEssenceIsTalent = true;
                    i--;
                    continue;
                }

                var selectedAttack = possibleAttacks.GetRandomWeightedElementWithSeed(this.seededNumberGenerator, x => x.randomnessWeight);

                randomEssences.Add(EventAPI.GenerateAttackEssence(selectedAttack));
                generatedEssencesScriptableObjects.Add(selectedAttack);
            }
        }

        return randomEssences;
    }
}
