/*
 * Shows the event text, then makes the player take one item from a set built by drawing one random
 * item per configured ItemChoice. Draws use the event's seeded number generator. An essence item
 * is reconfigured to infuse a randomly chosen curse before it is offered.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class ItemSelectionDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Each entry contributes exactly one card, so the number of cards offered equals the number of
    /// entries.
    /// </summary>
    public List<ItemChoice> itemChoices = new();

    public LocalizedString selectTitle;
    public LocalizedString takeItemChoice;
    
    protected override async UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var menuSettings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            allowCancel = true,
            title = selectTitle.GetLocalizedString()
        };

        await RequestPlayerChoice(new DiaryChoice(takeItemChoice));
        // The single take choice must be answered before the obligatory card menu opens; a null
        // result adds nothing to the inventory.
        var result = await RequestObligatoryCardChoice(menuSettings, GenerateItemInstances());
        
        if (result != null)
        {
            EventAPI.AddItemToPlayerInventory(result);
        }
        
        await CompleteEvent();
    }

    [System.Serializable]
    public struct ItemChoice
    {
        /// <summary>
        /// Pool for one slot; GetItem draws one element from it with the seeded generator.
        /// </summary>
        public List<ItemScriptableObject> randomItems;

        public ItemScriptableObject GetItem(SeededNumberGenerator seededNumberGenerator)
        {
            return randomItems.GetRandomElementWithSeed(seededNumberGenerator);
        }
    }

    private List<ItemInstance> GenerateItemInstances()
    {
        var itemInstances = new List<ItemInstance>();

        foreach (var itemChoice in itemChoices)
        {
            var itemSO = itemChoice.GetItem(seededNumberGenerator);
            
            //Grabs a random Curse as an Essence if the item is an essence
            if (itemSO.itemEffect is EssenceItemEffect essenceItemEffect)
            {
                // The drawn item's effect is switched to a talent essence. Its talent is a curse
                // picked by randomnessWeight with the same generator.
                essenceItemEffect.essenceType = EssenceItemEffect.EssenceType.Talent;
                var randomCurse = DiaryEventAPI.GetAllCurses().GetRandomWeightedElementWithSeed(
                    seededNumberGenerator, x => x.randomnessWeight);
                essenceItemEffect.talentToInfuse = new TalentInstance(randomCurse, null, true);
            }
                
            itemInstances.Add(new ItemInstance(itemSO));
        }

        return itemInstances;
    }
}
