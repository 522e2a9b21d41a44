/*
 * Shows the event text, waits for the single egg choice, then shows and gives the player one new
 * instance of the dl1Egg item.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class EggDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString selectEggChoice;
    public ItemScriptableObject dl1Egg;

    protected override async UniTask PlayEventInternal()
    {
        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // Get the initial player choice
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice>
            { new DiaryChoice(selectEggChoice) }.ToArray());

        // The choice index is not read, so any answer leads to the egg. The item is shown before
        // it is added to the inventory.
        ItemInstance itemToAdd = new ItemInstance(dl1Egg);
        await EventAPI.ShowCards(null, new[] { itemToAdd });
        EventAPI.AddItemToPlayerInventory(itemToAdd);
        // Complete the event when the player leaves
        await CompleteEvent();
    }

}
