/*
 * Shows the run's items in a left column and its creatures in a right one; pressing an item that
 * can target marks it chosen, and pressing a creature afterwards applies that item's effect to the
 * creature. DisplayMenu fills both columns from RunManager, fades the panel in and awaits a
 * TaskCompletionSource that CancelButton alone completes. A second DisplayMenu call while the menu
 * is open just awaits that same close. The isUsingItem flag blocks item presses, creature presses
 * and closing while an item's effect is awaited. The cards are rebuilt on every open and destroyed
 * when the closing fade ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;

// The items menu outside of battle: pressing an item (left) then a creature (right) uses the item on it
public class ItemsOutsideBattleMenu : MonoBehaviour, ICardHolder
{
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private Transform leftMenuContent;
    [SerializeField] private Transform rightMenuContent;

    /// <summary>
    /// Both lists are searched by GetCardDisplayer and emptied by ClearCards; ReplaceCard may swap
    /// a creature entry in place.
    /// </summary>
    private readonly List<AbstractCardDisplayer> itemCards = new();
    private readonly List<AbstractCardDisplayer> creatureCards = new();
    private AbstractCardDisplayer selectedItemCard;
    /// <summary>
    /// CancelButton completes it, and every awaiting DisplayMenu call then resumes, including one
    /// made while the menu was already open.
    /// </summary>
    private TaskCompletionSource<bool> closeMenuTask;
    /// <summary>
    /// True while UseItemOnCreature runs, so the choice can't change and the menu can't close in
    /// the middle of a use.
    /// </summary>
    private bool isUsingItem;

    public bool IsMenuOpen { get; private set; }

    /// <summary>
    /// Looked up on each read, so the panel object must carry a CanvasGroup.
    /// </summary>
    private CanvasGroup CanvasGroup => menuPanel.GetComponent<CanvasGroup>();

    private void Update()
    {
        // While the right-click panel is open, cancel is left to it, so one press doesn't close
        // both.
        if (!IsMenuOpen || (RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen))
        {
            return;
        }
        // CancelButton first drops a chosen item, so each press backs out one step: chosen item,
        // then the menu.
        if (InputManager.CancelAction.WasPerformedThisFrame())
        {
            CancelButton();
        }
    }

    // Opens the menu on the run's items and creatures, and returns once the player closed it
    public async Task DisplayMenu()
    {
        if (IsMenuOpen)
        {
            await closeMenuTask.Task;
            return;
        }
        IsMenuOpen = true;
        closeMenuTask = new TaskCompletionSource<bool>();
        ClearCards();
        RunManager.Instance.PlayerItems.ForEach(AddCardToLeftMenu);
        RunManager.Instance.PlayerCreatures.ForEach(AddCardToRightMenu);
        menuPanel.SetActive(true);
        // Stops a closing fade that may still be running; its OnComplete would otherwise hide the
        // panel and destroy the cards just made.
        CanvasGroup.DOKill();
        // SetUpdate(true) runs the fade on unscaled time, so it still plays when Time.timeScale is
        // zero.
        CanvasGroup.DOFade(1, 0.25f).From(0).SetUpdate(true);
        // On keyboard or controller the first item gets focus so navigation has a starting point;
        // with no items nothing is selected.
        if (!InputManager.Instance.IsUsingMouse && itemCards.Count > 0)
        {
            InputManager.SelectGameObject(itemCards[0].CardDragger.Button.gameObject);
        }
        await closeMenuTask.Task;
    }

    // The menu's close button: lets go of the pressed item first
    public void CancelButton()
    {
        if (!IsMenuOpen || isUsingItem)
        {
            return;
        }
        if (selectedItemCard != null)
        {
            SelectItemCard(null);
            return;
        }
        // Cleared before the fade, so Update and DisplayMenu treat the menu as closed at once;
        // reopening during the fade kills it.
        IsMenuOpen = false;
        CanvasGroup.DOKill();
        CanvasGroup.DOFade(0, 0.1f).SetUpdate(true).OnComplete(() =>
        {
            menuPanel.SetActive(false);
            ClearCards();
        });
        // TrySetResult does not throw if the task was already completed.
        closeMenuTask.TrySetResult(true);
    }

    public void AddCardToLeftMenu(ItemInstance item)
    {
        // Only Item2 of the pair the factory returns is kept, as the displayer.
        AbstractCardDisplayer card = CardFactory.Instance.InstantiateItemCard(item, leftMenuContent, this).Item2;
        itemCards.Add(card);
        card.CardDragger.allowDrag = false;
        // The lambda captures this card, so the handler knows which item was pressed.
        card.CardPressedHandler.onCardPressed += () => OnItemPressed(card);
    }

    private void AddCardToRightMenu(CreatureInstance creature)
    {
        creatureCards.Add(InitializeCreatureCard(CardFactory.Instance.InstantiateCreatureCard(creature, rightMenuContent, this).Item2));
    }

    private CreatureCardDisplayer InitializeCreatureCard(CreatureCardDisplayer card)
    {
        card.CardDragger.allowDrag = false;
        card.SetAttacksSelectionNavigation(false);
        // Creature presses only do something once an item is chosen.
        card.CardPressedHandler.onCardPressed += () => OnCreaturePressed(card);
        card.ButtonSelectedHandler.onCardRightClick += () => RightClickPanel.Instance.ShowRightClickPanel(card);
        return card;
    }

    public AbstractCardDisplayer GetCardDisplayer(CardInstance card)
    {
        return itemCards.Concat(creatureCards).FirstOrDefault(x => x != null && x.DisplayedCardInstance == card);
    }

    /// <summary>
    /// Only creature cards are swapped: the new displayer takes the old one's slot and gets the
    /// same press and right-click wiring; any other replacement is ignored.
    /// </summary>
    void ICardHolder.ReplaceCard(AbstractCardDisplayer oldCard, AbstractCardDisplayer newCard)
    {
        int index = creatureCards.IndexOf(oldCard);
        if (index >= 0 && newCard is CreatureCardDisplayer creatureCard)
        {
            creatureCards[index] = InitializeCreatureCard(creatureCard);
        }
    }

    private void OnItemPressed(AbstractCardDisplayer card)
    {
        if (isUsingItem)
        {
            return;
        }
        // Pressing the chosen item again unselects it.
        if (card == selectedItemCard)
        {
            SelectItemCard(null);
            return;
        }
        // An item that can't target a creature is refused with the wrong-action sound and never
        // becomes chosen.
        if (((ItemInstance)card.DisplayedCardInstance).IsNonTargetable)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
            return;
        }
        SelectItemCard(card);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.clickItem);
    }

    /// <summary>
    /// The old choice loses its highlight before the new one gets it; passing null just clears the
    /// choice.
    /// </summary>
    private void SelectItemCard(AbstractCardDisplayer card)
    {
        if (selectedItemCard != null)
        {
            selectedItemCard.ToggleCardChosen(false);
        }
        selectedItemCard = card;
        if (card != null)
        {
            card.ToggleCardChosen(true);
        }
    }

    /// <summary>
    /// async void because it runs as a press handler, so exceptions are caught and logged here,
    /// since no caller awaits them.
    /// </summary>
    private async void OnCreaturePressed(CreatureCardDisplayer card)
    {
        if (selectedItemCard == null || isUsingItem)
        {
            return;
        }
        // The item is read before SelectItemCard(null) drops the reference to its card.
        ItemInstance item = (ItemInstance)selectedItemCard.DisplayedCardInstance;
        SelectItemCard(null);
        isUsingItem = true;
        try
        {
            await UseItemOnCreature(item, card.DisplayedCreature);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error while using {item.ItemName} outside of battle: {e}");
        }
        // Reset after the catch, so a failed use doesn't leave the menu locked.
        isUsingItem = false;
    }

    // A used item leaves the run's items unless it has infinite uses; then the creature's effects hear of it
    private async Task UseItemOnCreature(ItemInstance item, CreatureInstance target)
    {
        // With no effect, or when UseItem reports false, the item stays in the run and no trigger
        // fires.
        if (item.ItemEffect == null || !await item.ItemEffect.UseItem(target))
        {
            return;
        }
        if (!item.ItemEffect.IsInfiniteUse())
        {
            // Removed from the run's list before the card animates out, so a reopened menu won't
            // list it.
            RunManager.Instance.PlayerItems.Remove(item);
            AbstractCardDisplayer usedCard = GetCardDisplayer(item);
            if (usedCard != null)
            {
                itemCards.Remove(usedCard);
                await usedCard.CardAnimator.PopOutCard();
                // As in ClearCards, the card's parent object is destroyed, not only the displayer.
                Destroy(usedCard.transform.parent.gameObject);
            }
        }
        // The target's after-use triggers are awaited one after another, for used-up and infinite
        // items alike.
        foreach (IAfterUseItemTrigger trigger in target.GetTriggers<IAfterUseItemTrigger>(true, true, false))
        {
            await trigger.OnAfterItemUsedOnThisCreatureOutsideOfBattle(item);
        }
    }

    private void ClearCards()
    {
        // Already destroyed entries compare equal to null and are skipped; the lists and the
        // choice are then reset so no reference to a dead card stays.
        foreach (AbstractCardDisplayer card in itemCards.Concat(creatureCards).Where(x => x != null))
        {
            Destroy(card.transform.parent.gameObject);
        }
        itemCards.Clear();
        creatureCards.Clear();
        selectedItemCard = null;
    }
}
