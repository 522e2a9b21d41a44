/*
 * Lets the player use a syringe item repeatedly. It temporarily replaces the player's inventory
 * with the syringe plus the items made so far, opens the item menu, and then restores the real
 * inventory. The items left in that temporary list are kept in createdItems between menu visits.
 * Leaving asks for confirmation only when something has been created.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class InfiniteSyringeDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString useSyringeChoice;
    public LocalizedString leaveChoice;
    public ItemScriptableObject syringeItem;
    public LocalizedString leaveWarning;

    /// <summary>
    /// Cleared at the start of each play and rebuilt after every menu visit.
    /// </summary>
    private List<ItemInstance> createdItems = new();

    protected override async UniTask PlayEventInternal()
    {
        createdItems.Clear();
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var choice = await RequestPlayerChoice(new DiaryChoice(useSyringeChoice), new DiaryChoice(leaveChoice));

        while (true)
        {
            if (choice == 0)
            {
                await ShowInventory();
            }
            else if (createdItems.Count <= 0 || await WindowManager.DisplayYesNoWarning(leaveWarning))
            {
                // Reached on leave when nothing was created, or after the player confirms the
                // leave warning.
                break;
            }

            choice = await RepeatLastPlayerChoice();
        }
        await CompleteEvent();
    }

    private async UniTask ShowInventory()
    {
        var syringeItemInstance = new ItemInstance(syringeItem);
        var fakeInventory = new List<ItemInstance> { syringeItemInstance };
        fakeInventory.AddRange(createdItems);
        // The real inventory is copied out before being replaced and is restored once the menu
        // closes.
        var oldInventory = EventAPI.GetPlayerItems().ToList();
        EventAPI.SetPlayerItems(fakeInventory);
        var menu = RunManager.Instance.ItemsOutsideBattleMenu;
        await menu.DisplayMenu();

        // The return of DisplayMenu is not treated as closing the menu; the code waits until
        // IsMenuOpen is false.
        await UniTask.WaitUntil(() => !menu.IsMenuOpen);
        createdItems.Clear();
        // Every entry other than this visit's syringe instance becomes a created item, replacing
        // the previous list.
        foreach (var item in fakeInventory)
        {
            if (item == syringeItemInstance) { continue;}
            createdItems.Add(item);
        }
        EventAPI.SetPlayerItems(oldInventory);
    }
}
