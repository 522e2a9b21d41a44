/*
 * Trades a food item for a new creature. eventMessages is read by index: entries 0 and 1 appear
 * before the bait choice and entries 2 and 3 after it. The bait choice shows a danger level
 * derived from the latest encounter number, and placing bait removes that food from the inventory.
 * Candidates are species at that danger level that like the bait's food type and are allowed to
 * appear; up to numberOfCreaturesToChoose are drawn by weight without repeats, and the player must
 * take one.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class SafariDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Number of creatures in the final offer.
    /// </summary>
    public int numberOfCreaturesToChoose = 3;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString placeBaitChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString leaveChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString selectCreatureChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString placeBaitTitle;

    /// <summary>
    /// Set by PlaceFoodBait; GetCreaturesToChooseFrom reads its food type, so the bait must be
    /// placed before that call.
    /// </summary>
    private ItemInstance placedBait = null;

    protected override async UniTask PlayEventInternal()
    {
        this.placedBait = null;

        for(int i = 0;i < 2;i++)
        {
            await this.ShowText(this.eventMessages[i]);
        }

        // Fills the danger_level variable in the choice text with the same level that later
        // filters the candidates.
        this.SetLocalizedStringVariable(this.placeBaitChoice, "danger_level", this.GetCreaturesDangerLevel().ToString());

        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(placeBaitChoice), new DiaryChoice(leaveChoice));

        while (true)
        {
            if (playerChoiceIndex == 0)
            {
                if (await PlaceFoodBait()) break;
            }
            else
            {
                await CompleteEvent();
                return;
            }

            playerChoiceIndex = await RepeatLastPlayerChoice();
        }

        for (int i = 2; i < 4; i++)
        {
            await this.ShowText(this.eventMessages[i]);
        }

        await this.RequestPlayerChoice(new DiaryChoice(selectCreatureChoice));

        var selectedCreature = await RequestObligatoryCardChoice(null, GetCreaturesToChooseFrom());

        await EventAPI.ShowNewlyAddedCards(selectedCreature);
        EventAPI.AddCreatureToPlayerDeck(selectedCreature);
        await CompleteEvent();
    }

    private async Task<bool> PlaceFoodBait()
    {
        var possibleFood = EventAPI.GetPlayerFood();

        var cardSelectionSettings = new DisplayScripts.CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 1,
            title = this.placeBaitTitle.GetLocalizedString()
        };

        var baitToPlace = await EventAPI.AskForCardSelection(possibleFood, cardSelectionSettings);

        // Zero selected cards means the picker was cancelled, which returns to the choice.
        if (baitToPlace.Count == 0)
        {
            return false;
        }

        var selectedBait = baitToPlace.FirstOrDefault();

        if (selectedBait == null)
        {
            return false;
        }

        this.placedBait = selectedBait;

        // The bait is consumed as soon as it is chosen.
        EventAPI.RemoveItemFromPlayerInventory(selectedBait);

        return true;
    }

    private List<CreatureInstance> GetCreaturesToChooseFrom()
    {
        var creaturesToChooseFrom = new List<CreatureInstance>();

        var creaturesToCheckFrom = ConstantsManager.CreatureIndex.objectList.Values.ToList();
        // Keeps only species whose DangerLevel equals the encounter-based level.
        creaturesToCheckFrom.RemoveAll(x => x.DangerLevel != GetCreaturesDangerLevel());

        // Relies on the bait's itemEffect being a FoodItemEffect; any other type throws on the
        // cast.
        var foodType = ((FoodItemEffect)this.placedBait.ItemData.itemEffect).alimentationType;

        // Keeps only species whose compatibility with this food type is Liked.
        creaturesToCheckFrom.RemoveAll(x => Alimentation.GetFoodCompatibility(x, foodType) != Alimentation.FoodCompatibility.Liked);

        creaturesToCheckFrom.RemoveAll(x => !x.IsAllowedToAppear());

        for (int i = 0; i < this.numberOfCreaturesToChoose; i++)
        {
            var newCreatureSO = creaturesToCheckFrom.GetRandomWeightedElementWithSeed(this.seededNumberGenerator, x => x.randomnessWeight);
            var newCreatureInstance = new CreatureInstance(newCreatureSO);
            
            creaturesToChooseFrom.Add(newCreatureInstance);
            // Removing the drawn species from the pool keeps duplicates out of the offer.
            creaturesToCheckFrom.Remove(newCreatureInstance.CreatureData);
        }

        return creaturesToChooseFrom;
    }

    private int GetCreaturesDangerLevel()
    {
        int currentEncounter = DiaryProgressionManager.Instance.LatestEncounterNumber;

        // Example: encounter 2 or lower gives level 1, encounter 4 falls in 3 to 5 and gives level
        // 2, and encounter 6 or higher gives level 3.
        if (currentEncounter <= 2)
        {
            return 1;
        }
        else if (currentEncounter <= 5)
        {
            return 2;
        }
        else
        {
            return 3;
        }
    }
}
