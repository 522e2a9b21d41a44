/*
 * Lets the player either fully heal one creature (blue) or give one creature a batch of random
 * mutations (red). Both paths open a cancelable picker. A cancel, an empty pick or a declined
 * warning returns false, and PlayEventInternal then repeats the last choice, so the player can
 * switch colour. The creature that was changed is kept in selectedCreature and shown once the loop
 * ends.
 */
using Cysharp.Threading.Tasks;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class RedOrBlueDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Number of mutation rolls; a roll whose talent or attack pick comes back null adds nothing,
    /// so the creature can end up with fewer.
    /// </summary>
    public int numberOfMutations = 5;
    /// <summary>
    /// Chance passed to IsLucky on each roll to decide whether that roll adds a curse instead of a
    /// talent or attack.
    /// </summary>
    public float curseChance = 0.2f;

    [SerializeField]
    public UnityEngine.Localization.LocalizedString redChoice;

    [SerializeField]
    public UnityEngine.Localization.LocalizedString blueChoice;

    [SerializeField]
    public UnityEngine.Localization.LocalizedString redChoiceWarning;

    /// <summary>
    /// Set by whichever branch succeeds and read after the loop for the final card display. It is
    /// reset at the start, so a replayed event never shows an earlier creature.
    /// </summary>
    private CreatureInstance selectedCreature = null;

    protected override async UniTask PlayEventInternal()
    {
        selectedCreature = null;

        foreach (var eventMessage in this.eventMessages)
        {
            await ShowText(eventMessage);
        }

        // Indexes follow the argument order: 0 is blue (heal) and 1 is red (mutate).
        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(blueChoice), new DiaryChoice(redChoice));

        while (true)
        {
            if (playerChoiceIndex == 0)
            {
                if (await SelectCreatureToHeal()) break;
            }
            else
            {
                if (await SelectCreatureToMutate()) break;
            }

            playerChoiceIndex = await RepeatLastPlayerChoice();
        }

        await EventAPI.ShowCards(null, this.selectedCreature);

        await CompleteEvent();
    }

    private async Task<bool> SelectCreatureToHeal()
    {
        var playerCreatures = EventAPI.GetPlayerCreatures();

        var creaturesSelectedForHealing = await EventAPI.AskForCardSelection(playerCreatures, new DisplayScripts.CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 1
        });

        // Zero selected cards means the picker was cancelled.
        if (creaturesSelectedForHealing.Count == 0)
        {
            return false;
        }

        var selectedCreature = creaturesSelectedForHealing.FirstOrDefault();

        if (selectedCreature == null)
        {
            return false;
        }

        selectedCreature.CurrentHealth = selectedCreature.MaxHealth;
        this.selectedCreature = selectedCreature;

        return true;
    }

    private async Task<bool> SelectCreatureToMutate()
    {
        var playerCreatures = EventAPI.GetPlayerCreatures();

        var creaturesSelectedForMutating = await EventAPI.AskForCardSelection(playerCreatures, new DisplayScripts.CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 1
        });

        if (creaturesSelectedForMutating.Count == 0)
        {
            return false;
        }

        // The warning appears only after a creature is picked; answering no returns to the choice
        // before any mutation is applied.
        if (!await WindowManager.DisplayYesNoWarning(this.redChoiceWarning))
        {
            return false;
        }

        var selectedCreature = creaturesSelectedForMutating.FirstOrDefault();

        if (selectedCreature == null)
        {
            return false;
        }

        for (int i = 0; i < this.numberOfMutations; i++)
        {
            // When IsLucky succeeds for curseChance, this roll adds a random curse and no talent
            // or attack.
            if (EventAPI.IsLucky(this.curseChance, this.seededNumberGenerator))
            {
                DiaryEventAPI.AddRandomCurseToCreature(selectedCreature, this.seededNumberGenerator);
            }
            else // create attack or talent based on randomVariable
            {
                // Only the values 0 and 1 are handled: 0 adds a talent and 1 adds an attack; any
                // other value adds nothing.
                var randomValueBetweenONE = this.seededNumberGenerator.GetRandomInt(0, 2);
                
                if(randomValueBetweenONE == 0)
                {
                    // The pick receives the creature's current talents and the party's highest
                    // danger level; a null result skips this roll.
                    var randomTalent = DiaryEventAPI.GetRandomTalent(
                    this.seededNumberGenerator,
                    selectedCreature.TalentInstances.ConvertAll(x => x.TalentData),
                    EventAPI.GetHighestDangerLevelFromPlayerCreatures());

                    if (randomTalent == null)
                    {
                        continue;
                    }

                    selectedCreature.Mutations.Add(new TalentMutation(selectedCreature, randomTalent));
                }
                else if (randomValueBetweenONE == 1)
                {
                    var randomMove = DiaryEventAPI.GetRandomMove(
                    this.seededNumberGenerator,
                    selectedCreature.AttackInstances.ConvertAll(x => x.AttackData),
                    EventAPI.GetHighestDangerLevelFromPlayerCreatures());

                    if (randomMove == null)
                    {
                        continue;
                    }

                    selectedCreature.Mutations.Add(new AttackMutation(selectedCreature, randomMove));
                }
            }
        }

        this.selectedCreature = selectedCreature;

        return true;
    }
}
