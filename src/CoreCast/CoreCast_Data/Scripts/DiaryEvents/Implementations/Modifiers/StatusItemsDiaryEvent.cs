/*
 * Gives the player two status items, each taken from a fresh random offer drawn from statusItems
 * with the seeded generator. secondBatchMessage is shown between the two picks. GetRandomItems is
 * public because RestSiteDiaryEvent also draws items through it.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

public class StatusItemsDiaryEvent : AbstractDiaryEventBehaviour
{
    public List<ItemScriptableObject> statusItems = new List<ItemScriptableObject>();
    public int numberOfItemsToChooseFrom = 3;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString secondBatchMessage;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString takeItemChoice;

    protected override async UniTask PlayEventInternal()
    {
        foreach (var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        // Two rounds, and the extra message follows only the first one.
        var maxItems = 2;
        for (int i = 0; i < maxItems; i++)
        {
            await RequestPlayerChoice(new DiaryChoice(takeItemChoice));

            var itemCards = GetRandomItems(this.numberOfItemsToChooseFrom).ConvertAll(item => new ItemInstance(item));

            var chosenItem = await RequestObligatoryCardChoice(null, itemCards);

            EventAPI.AddItemToPlayerInventory(chosenItem);

            if (i < maxItems - 1)
            {
                await ShowText(secondBatchMessage);
            }
        }

        await CompleteEvent();
    }

    public List<ItemScriptableObject> GetRandomItems(int numberOfItems)
    {
        var randomItems = new List<ItemScriptableObject>();
        for (int i = 0; i < numberOfItems; i++)
        {
            // Each pick also receives the items drawn so far in this call.
            randomItems.Add(this.statusItems.GetRandomElementWithSeed(this.seededNumberGenerator, randomItems));
        }

        return randomItems;
    }
}
