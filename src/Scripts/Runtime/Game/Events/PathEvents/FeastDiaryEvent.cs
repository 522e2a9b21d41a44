/*
 * Lets the player trade one food item for a max-health boost on every creature that likes that
 * food. SelectFood removes the confirmed food from the inventory and stores it in selectedFood.
 * PlayEventInternal then computes the boost with GetMaxHpIncrease, applies it through
 * ApplyMutations and shows the affected creatures. GetPlayerCreaturesThatLikeTheFood reads
 * selectedFood, so it only works after a food has been chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class FeastDiaryEvent : AbstractDiaryEventBehaviour
{
    private ItemInstance selectedFood;

    public LocalizedString prepareFoodChoice;
    public LocalizedString leaveChoice;
    public LocalizedString selectFoodTitle;
    public LocalizedString increaseHpWarning;


    
    protected override async UniTask PlayEventInternal()
    {
        // Cleared on every play so an earlier food is not reused.
        selectedFood = null;
            foreach (var message in eventMessages)
            {
                await ShowText(message);
            }

            var selectedOption = await RequestPlayerChoice(
                new List<DiaryChoice> { new DiaryChoice(prepareFoodChoice), new DiaryChoice(leaveChoice) }.ToArray());
            while (selectedOption == 0)
            {
                if (await SelectFood())
                {
                    break;
                }
                selectedOption = await RepeatLastPlayerChoice();
            }

            // After the loop the option is 0 only when SelectFood succeeded.
            if (selectedOption == 1)
            {
                await CompleteEvent();
                return;
            }
        var maxHpIncrease = GetMaxHpIncrease(selectedFood);
        // Current health rises by the same amount as max health.
        var currentHpIncrease = maxHpIncrease;
        ApplyMutations(maxHpIncrease, currentHpIncrease);
        await EventAPI.ShowCards(null, GetPlayerCreaturesThatLikeTheFood().ToArray());
        await CompleteEvent();
    }
    
    async Task<bool> SelectFood()
    { 
        // This local list shadows the field, and the field is set only at the end, after
        // confirmation.
        List<ItemInstance>  selectedFood = await EventAPI.AskForCardSelection(EventAPI.GetPlayerFood(),
            new CardSelectionMenu.MenuSettings()
            {
                allowCancel = true,
                maxNumberOfCards = 1,
                title = selectFoodTitle.GetLocalizedString()
            });
        if (selectedFood.Count == 0)
        {
            return false;
        }

        // The warning shows the boost before the player commits.
        SetLocalizedStringVariable(increaseHpWarning, "number", GetMaxHpIncrease(selectedFood.FirstOrDefault()).ToString());
        var warningChoice = await WindowManager.DisplayYesNoWarning(increaseHpWarning);
        if (!warningChoice)
        {
            return false;
        }
        var food = selectedFood.FirstOrDefault();
        if (food == null)
        {
            return false;
        }
        this.selectedFood = food;
        // The food leaves the inventory as soon as the player confirms.
        EventAPI.RemoveItemFromPlayerInventory(food);
        return true;
    } 
    List<CreatureInstance> GetPlayerCreaturesThatLikeTheFood()
    {
        var foodType = (selectedFood.ItemData.itemEffect as FoodItemEffect).alimentationType;
        var playerCreaturesThatLikeTheFood =
            EventAPI.GetPlayerCreatures().Where(x => Alimentation.GetFoodCompatibility(x, foodType) == Alimentation.FoodCompatibility.Liked).ToList();
        return playerCreaturesThatLikeTheFood;
    }

    int GetMaxHpIncrease(ItemInstance food)
    {
        // Items without a food effect give 0.
        var foodEffect = food.ItemData.itemEffect as FoodItemEffect;
        if (foodEffect == null)
        {
            return 0;
        }
        // Food of type All gives a flat 1. Other food gives likedFoodHealAmount minus 2, clamped
        // to 1..4, so 7 gives 4 and 3 gives 1.
        if (foodEffect.alimentationType == Alimentation.Type.All)
        {
            return 1;
        }
        return Mathf.Clamp(foodEffect.likedFoodHealAmount - 2, 1, 4);
    }

    void ApplyMutations(int maxHpIncrease, int currentHpIncrease)
    {
        var playerCreaturesThatLikeTheFood = GetPlayerCreaturesThatLikeTheFood();
        foreach (var creatureInstance in playerCreaturesThatLikeTheFood)
        {
            MaxHealthMutation mutation = new MaxHealthMutation(creatureInstance, maxHpIncrease);
            creatureInstance.Mutations.Add(mutation);
            // Adds straight to current health, since the mutation has already raised the max by
            // the same amount.
            creatureInstance.CurrentHealth += currentHpIncrease;
        }
    }
}
