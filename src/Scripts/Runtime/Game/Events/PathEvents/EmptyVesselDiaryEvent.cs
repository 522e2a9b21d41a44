using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

/// <summary>
/// Shows the event text, waits for the single choice, then creates a fresh instance of cardToGive,
/// adds it to the deck and shows it as newly added.
/// </summary>
public class EmptyVesselDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString getCardChoice;
    public CreatureScriptableObject cardToGive;

    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }
        
        // The choice index is not read.
        var playerChoice = await RequestPlayerChoice(new List<DiaryChoice> { new DiaryChoice(getCardChoice) }.ToArray());
        CreatureInstance newCreature = new CreatureInstance(cardToGive);
        // Unlike the egg event, the card is added before it is shown.
        EventAPI.AddCreatureToPlayerDeck(newCreature);
        await EventAPI.ShowNewlyAddedCards(new[] { newCreature });
        // Complete the event
        await CompleteEvent();
    }
}
