/*
 * Shows the event text and asks the player to confirm. It then requires one creature to be chosen,
 * gives it the configured move as an AttackMutation, and shows its updated card.
 */
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class PhantomMatterDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString mutateChoice;
    public AttackScriptableObject move;

    protected override async Cysharp.Threading.Tasks.UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        await RequestPlayerChoice(new DiaryChoice(mutateChoice));
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 1,
            allowCancel = true
        };
        var selectedCreatureInstance = await this.RequestObligatoryCardChoice(menuSettings, EventAPI.GetPlayerCreatures());
        // The chosen creature gains move as a new attack mutation.
        selectedCreatureInstance.Mutations.Add(new AttackMutation(selectedCreatureInstance, move));
        await EventAPI.ShowCards(null, selectedCreatureInstance);
        await CompleteEvent();
    }
}
