/*
 * A rest stop with three options: heal every party creature by healAmount, receive random food, or
 * receive random status items. Food comes from the foodItems list. Status items are drawn through
 * the StatusItemsDiaryEvent effect of another event asset, so that item pool is configured there.
 * Both item options add every drawn card to the inventory before showing it.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading.Tasks;

public class RestSiteDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Must hold an event whose eventEffect is a StatusItemsDiaryEvent, because GiveRandomItems
    /// casts it to that type.
    /// </summary>
    public DiaryEventScriptableObject statusItemsDiaryEvent;
    public int healAmount = 1;
    public int numberOfRandomFood = 1;
    public int numberOfRandomItems = 2;
    public List<ItemScriptableObject> foodItems = new List<ItemScriptableObject>();

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString restChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString randomFoodChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString randomItemsChoice;

    protected override async UniTask PlayEventInternal()
    {
        foreach(var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        // Indexes follow the argument order: 0 rests, 1 gives food and 2 gives items.
        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(restChoice), new DiaryChoice(randomFoodChoice), new DiaryChoice(randomItemsChoice));

        if (playerChoiceIndex == 0)
        {
            HealPlayerCreatures();
        }
        else if (playerChoiceIndex == 1)
        {
            await GiveRandomFood();
        }
        else if (playerChoiceIndex == 2)
        {
            await GiveRandomItems();
        }

        await CompleteEvent();
    }

    private void HealPlayerCreatures()
    {
        foreach (var creature in EventAPI.GetPlayerCreatures())
        {
            EventAPI.Heal(creature, this.healAmount);
        }
    }

    private async Task GiveRandomFood()
    {
        var randomFoodCards = this.GetRandomFoodItems(this.numberOfRandomFood).ConvertAll(item => new ItemInstance(item));
        await this.GiveCards(randomFoodCards);
    }

    private async Task GiveRandomItems()
    {
        // A direct cast, which throws InvalidCastException if the configured effect has another
        // type.
        var statusItemsDiaryEffect = (StatusItemsDiaryEvent)this.statusItemsDiaryEvent.eventEffect;

        var randomItemsCards = statusItemsDiaryEffect.GetRandomItems(this.numberOfRandomItems).ConvertAll(item => new ItemInstance(item));
        await this.GiveCards(randomItemsCards);
    }

    private async Task GiveCards(List<ItemInstance> cardsToGive)
    {
        foreach (var item in cardsToGive)
        {
            EventAPI.AddItemToPlayerInventory(item);
        }

        // The items are already in the inventory by the time they are displayed.
        await EventAPI.ShowCards(null, cardsToGive.ToArray());
    }

    private List<ItemScriptableObject> GetRandomFoodItems(int numberOfItems)
    {
        var randomFoodItems = new List<ItemScriptableObject>();
        for (int i = 0; i < numberOfItems; i++)
        {
            // Each pick also receives the items drawn so far in this call.
            randomFoodItems.Add(this.foodItems.GetRandomElementWithSeed(this.seededNumberGenerator, randomFoodItems));
        }

        return randomFoodItems;
    }
}
