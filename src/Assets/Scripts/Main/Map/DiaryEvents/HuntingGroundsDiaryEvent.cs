/*
 * Offers a choice between picking one normal food item and gambling on a prime food item. The
 * normal path re-offers the last choice whenever the picker is cancelled. The prime path always
 * ends the event, whether the roll succeeds or fails. Both the luck roll and the prime item drawn
 * come from the event's seeded number generator.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class HuntingGroundsDiaryEvent : AbstractDiaryEventBehaviour
{
    [SerializeField]
    private List<ItemScriptableObject> primeFood = new();
    [SerializeField]
    private List<ItemScriptableObject> normalFood = new();
    /// <summary>
    /// Probability passed to EventAPI.IsLucky for the prime food roll; 0.5 by default.
    /// </summary>
    public float successChance = 0.5f;
    public LocalizedString normalFoodChoice;
    public LocalizedString primeFoodChoice;
    public LocalizedString normalFoodGiven;
    public LocalizedString primeFoodGiven;
    public LocalizedString primeFoodFailed;

    protected override async UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var choice = await RequestPlayerChoice(new DiaryChoice(normalFoodChoice), new DiaryChoice(primeFoodChoice));

        // Only a completed normal pick or any prime attempt breaks the loop.
        while (true)
        {
            if (choice == 0)
            {
                var success = await GiveNormalFood();
                if (success)
                {
                    break;
                }
            }
            else
            {
                await GivePrimeFood();
                break;
            }
            choice = await RepeatLastPlayerChoice();
        }
        await CompleteEvent();
    }

    private async UniTask<bool> GiveNormalFood()
    {
        // Builds a fresh ItemInstance for every configured normal food so the player can pick one.
        var items = normalFood.ConvertAll(x => new ItemInstance(x));
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            allowCancel = true,
            maxNumberOfCards = 1
        };
        var selectedItems = await EventAPI.AskForCardSelection(items, menuSettings);

        if (selectedItems.Count == 0)
        {
            return false;
        }

        EventAPI.AddItemToPlayerInventory(selectedItems.FirstOrDefault());
        await ShowText(normalFoodGiven);
        return true;
    }

    private async Task GivePrimeFood()
    {
        // One roll decides the outcome. On success a random prime food is drawn with the same
        // generator, so results follow the seed.
        var success = EventAPI.IsLucky(successChance, seededNumberGenerator);
        if (success)
        {
            var item =  new ItemInstance(primeFood.GetRandomElementWithSeed(seededNumberGenerator));
            await UniTask.NextFrame();
            // This non-cancellable selection, capped at zero cards, serves here only to display
            // the won item before it is added.
            await EventAPI.AskForCardSelection(new List<ItemInstance> { item }, new CardSelectionMenu.MenuSettings()
            {
                allowCancel = false,
                maxNumberOfCards = 0
            });
            EventAPI.AddItemToPlayerInventory(item);
            await ShowText(primeFoodGiven);
        }
        else
        {
            await ShowText(primeFoodFailed);
        }

        // Waits half a second before control returns and the event completes.
        await UniTask.Delay(500);

    }
}
