/*
 * Brings one dead creature back into the player's deck. Candidates are the run's dead creatures
 * that are not discarded and have no health left. The picker has no cancel flag; a null pick or a
 * declined warning repeats the last choice. A revived creature gets either full health or 1 plus
 * extraHealAfterRevival, leaves the dead list and joins the deck, and GetWeightMultiplier returns
 * 0 when there is no candidate.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class RevivalDiaryEvent : AbstractDiaryEventBehaviour
{
    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString reviveChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString leaveChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString reviveCreatureTitle;

    /// <summary>
    /// Used only when fullyHealAfterRevival is false; with the default of 1 the creature comes back
    /// with 2 health.
    /// </summary>
    public int extraHealAfterRevival = 1;

    public bool fullyHealAfterRevival;
 
    protected override async UniTask PlayEventInternal()
    {
        foreach(var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        // 0 revives and 1 leaves.
        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(reviveChoice), new DiaryChoice(leaveChoice));

        while (true)
        {
            if (playerChoiceIndex == 0)
            {
                if (await ReviveDeadCreature()) break;
            }
            else
            {
                await this.CompleteEvent();
                return;
            }

            playerChoiceIndex = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    private async Task<bool> ReviveDeadCreature()
    {
        var cardSelectionSettings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = this.reviveCreatureTitle.GetLocalizedString()
        };

        await UniTask.NextFrame();

        var creatureSelectedForRevive = await EventAPI.AskForCardSelection(GetCreaturesThatCanBeRevived(), cardSelectionSettings);

        var selectedCreature = creatureSelectedForRevive.FirstOrDefault();

        if(selectedCreature != null)
        {
            // The generic confirmation appears only after a creature is picked; declining returns
            // false with nothing changed.
            if (!await WindowManager.DisplayYesNoWarning(ConstantsManager.BattleConfig.genericWarning))
            {
                return false;
            }
        }

        if (selectedCreature != null)
        {
            if(fullyHealAfterRevival)
                selectedCreature.CurrentHealth = selectedCreature.MaxHealth;
            else
                selectedCreature.CurrentHealth = 1 + this.extraHealAfterRevival;

            // Taken out of the list that GetPlayerDeadCreatures returns before being shown and
            // added to the deck.
            EventAPI.GetPlayerDeadCreatures().Remove(selectedCreature);
            await EventAPI.ShowNewlyAddedCards(selectedCreature);
            EventAPI.AddCreatureToPlayerDeck(selectedCreature);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns a list that contains all the creatures that can be revived.
    /// </summary>
    private List<CreatureInstance> GetCreaturesThatCanBeRevived()
    {
        var deadCreatures = RunManager.Instance.GetDeadCreaturesWithoutDiscardedOnes();

        // remove alive creatures
        deadCreatures.RemoveAll(c => c.CurrentHealth > 0);

        return deadCreatures;
    }

    public override float GetWeightMultiplier()
    {
        // The candidate list is rebuilt on each call, so the multiplier follows the current dead
        // list.
        if (GetCreaturesThatCanBeRevived().Count <= 0) return 0;

        return base.GetWeightMultiplier();
    }
}
