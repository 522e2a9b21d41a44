/*
 * Shows a slide-in inventory panel of item cards for one side of the board and lets the player
 * pick an item and aim it with a bezier arrow. Each instance registers itself in one of two static
 * slots at Awake, and only the main instance reads input to open, close or deselect. Cards are
 * spawned through the card factory and tracked in spawnedItems. Clicking a card toggles selection,
 * sends a non-targetable item to a confirmation prompt, or selects the card and shows the arrow.
 * Showing and hiding set the camera offset at once, then a coroutine staggers the canvas tween
 * against the holders refresh and resets button navigation afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace DisplayScripts
{
    /// <summary>
    /// One instance per side, picked by isMainInventoryInstance; it passes itself to the card
    /// factory for every card it spawns.
    /// </summary>
    public class InventoryDisplayManager : MonoBehaviour, ICardHolder
    {
        [SerializeField] private DynamicCamera dynamicCamera;
        [SerializeField] private RectTransform inventoryCanvas;
        [SerializeField] private RectTransform cardsParent;
        [SerializeField] private GameObject bezierArrow;

        /// <summary>
        /// Decides which static slot Awake fills and whether this instance handles input, so it
        /// must be set before Awake runs.
        /// </summary>
        public bool isMainInventoryInstance = true;

        /// <summary>
        /// Whichever instance awakes last with the matching flag overwrites the slot.
        /// </summary>
        public static InventoryDisplayManager MainInstance { get; private set; }

        public static InventoryDisplayManager EnemyInstance { get; private set; }

        private bool isInventoryDisplayed;
        public bool IsInventoryDisplayed => isInventoryDisplayed;
        /// <summary>
        /// A null slot counts as not displayed.
        /// </summary>
        public static bool IsAnyInventoryDisplayed =>
            (MainInstance != null && MainInstance.isInventoryDisplayed) || (EnemyInstance != null && EnemyInstance.isInventoryDisplayed);

        /// <summary>
        /// The card currently aimed with the arrow; null means nothing is selected.
        /// </summary>
        private SpawnedItem selectedSpawnedItem;
        public bool IsItemSelected => selectedSpawnedItem != null;
        public ItemInstance SelectedItemInstance => selectedSpawnedItem?.itemInstance;

        /// <summary>
        /// Written to the dynamic camera's general offset while open and reset to zero on close.
        /// </summary>
        public Vector2 openInventoryCameraOffset = new Vector2(-220, 10);

        [SerializeField] private LocalizedString nonTargetableItemWarning;

        private class SpawnedItem
        {
            public ItemInstance itemInstance;
            public ItemCardDisplayer itemCardDisplayer;

            public SpawnedItem(ItemInstance itemInstance, ItemCardDisplayer itemCardDisplayer)
            {
                this.itemInstance = itemInstance;
                this.itemCardDisplayer = itemCardDisplayer;
            }
        }

        /// <summary>
        /// Added to the canvas position both for the slide-in start point and for the slide-out end
        /// point.
        /// </summary>
        [SerializeField] private Vector2 inventoryHiddenPositionOffset = new Vector2(-50, 0);

        [SerializeField] private float showDuration = 0.5f;
        [SerializeField] private float hideDuration = 0.5f;
        private List<SpawnedItem> spawnedItems = new List<SpawnedItem>();

        [SerializeField] private ScrollbarDragDetector scrollbar;
        /// <summary>
        /// Starts at -1 so that the first value seen during a user drag is only recorded and does
        /// not deselect.
        /// </summary>
        private float lastScrollValue = -1;

        /// <summary>
        /// Resting position the show tween returns to; captured once in Start and never rewritten.
        /// </summary>
        private Vector3 initialInventoryCanvasPosition;

        /// <summary>
        /// Unlike selectedSpawnedItem it survives deselection, so gamepad focus can return to this
        /// card when the panel reopens.
        /// </summary>
        private SpawnedItem lastSelectedItem;

        private void Awake()
        {
            if (isMainInventoryInstance)
            {
                MainInstance = this;
            }
            else
            {
                EnemyInstance = this;
            }
        }

        private void Start()
        {
            initialInventoryCanvasPosition = inventoryCanvas.position;
            bezierArrowScript = bezierArrow.GetComponentInChildren<BezierLineArrow>();
        }

        /// <summary>
        /// While open, the inventory key closes the panel, cancel drops a selection before it ever
        /// closes, and right click only drops a selection.
        /// </summary>
        private async Task Update()
        {
            if (isMainInventoryInstance)
            {
                if (isInventoryDisplayed)
                {
                    if (InputManager.InventoryAction.WasPerformedThisFrame())
                    {
                        HideInventory();
                    }

                    if (InputManager.CancelAction.WasPerformedThisFrame())
                    {
                        if (IsItemSelected)
                        {
                            DeselectCurrentItem();
                        }
                        else
                        {
                            HideInventory();
                        }
                    }

                    if (InputManager.FindAction("UI/RightClick").WasPerformedThisFrame() && IsItemSelected)
                    {
                        DeselectCurrentItem();
                    }
                }
                else
                {
                    if (InputManager.InventoryAction.WasPerformedThisFrame())
                    {
                        ShowInventory();
                    }
                }
            }

            // Runs for both sides and keeps the arrow's origin on the selected card every frame.
            if (isInventoryDisplayed && IsItemSelected)
            {
                bezierArrow.transform.position = selectedSpawnedItem.itemCardDisplayer.transform.position;
            }
        }

        private void LateUpdate()
        {
            // Called every frame; the method returns early for gamepad input and for the enemy
            // instance.
            HideIfClickedOutside(inventoryCanvas.gameObject);
        }
        
        public static InventoryDisplayManager GetInstance(bool isMainInventory)
        {
            if (isMainInventory)
            {
                return MainInstance;
            }
            else
            {
                return EnemyInstance;
            }
        }

        public void LoadItems(List<ItemInstance> items)
        {
            // Iterates a copy because DeleteSpawnedItem removes from spawnedItems, which would
            // break enumeration of the live list.
            foreach (SpawnedItem spawnedItem in new List<SpawnedItem>(spawnedItems))
            {
                DeleteSpawnedItem(spawnedItem);
            }

            foreach (ItemInstance item in items)
            {
                SpawnItem(item);
            }
        }

        /// <summary>
        /// Dragging is disabled, and both a press and another card's drag start go through
        /// OnClickedItem, which the lambda binds to this exact entry.
        /// </summary>
        public void SpawnItem(ItemInstance itemInstance)
        {
            var instantiatedCard = CardFactory.Instance.InstantiateItemCard(itemInstance, cardsParent, this);

            SpawnedItem newSpawnedItem = new SpawnedItem(itemInstance, instantiatedCard.itemCardDisplayer);
            spawnedItems.Add(newSpawnedItem);

            instantiatedCard.itemCardDisplayer.CardDragger.allowDrag = false;

            instantiatedCard.itemCardDisplayer.CardPressedHandler.onCardPressed += () => OnClickedItem(newSpawnedItem);
            instantiatedCard.itemCardDisplayer.ButtonSelectedHandler.onCardOtherStartDrag += () => OnClickedItem(newSpawnedItem);
            instantiatedCard.itemCardDisplayer.CardAnimator.zoomScaleValue = 1.2f;
            instantiatedCard.itemCardDisplayer.CardAnimator.ZoomDuration = 0.2f;
        }

        public void SortItems()
        {
            // Uses string.CompareTo, which is culture-sensitive; for names "Potion" and "Bomb",
            // Bomb gets index 0 and Potion index 1.
            spawnedItems.Sort((x, y) => x.itemInstance.ItemData.name.CompareTo(y.itemInstance.ItemData.name));
            
            for (int i = 0; i < spawnedItems.Count; i++)
            {
                // Each card sits inside a wrapper parent, so the wrapper is the transform whose
                // order is changed.
                spawnedItems[i].itemCardDisplayer.transform.parent.SetSiblingIndex(i);
            }
        }

        public void RemoveItem(ItemInstance itemInstance)
        {
            // Matches by reference; an item that is not found only logs an error and does not
            // throw.
            SpawnedItem itemToRemove = spawnedItems.FirstOrDefault(x => x.itemInstance == itemInstance);
            if (itemToRemove != null)
            {
                DeleteSpawnedItem(itemToRemove);
            }
            else
            {
                UnityEngine.Debug.LogError($"Trying to remove item {itemInstance?.ItemName} but it is not in the inventory");
            }
        }
        
        /// <summary>
        /// To be called when an item was used
        /// </summary>
        public void OnUsedItem()
        {
            // With no selection nothing happens, so a non-targetable item, which is never
            // selected, leaves the panel open after use.
            if (IsItemSelected)
            {
                DeselectCurrentItem();
                // The hide runs 0.05 s later through a DOTween delayed call, after deselection has
                // already taken effect.
                DOVirtual.DelayedCall(0.05f, HideInventory);
            }
        }

        public void OnHoveredCreature(CreatureInstance creature)
        {
            // A null creature or no selection clears the arrow text; otherwise the selected item's
            // effect supplies the hover label for that creature.
            if (creature != null && IsItemSelected)
            {
                bezierArrowScript.SetText(selectedSpawnedItem.itemInstance.ItemEffect.GetArrowTextCreatureHover(creature));
            }
            else
            {
                bezierArrowScript.SetText("");
            }
        }

        private void DeleteSpawnedItem(SpawnedItem spawnedItem)
        {
            spawnedItems.Remove(spawnedItem);
            // Destroys the wrapper parent, which takes the card with it.
            Destroy(spawnedItem.itemCardDisplayer.transform.parent.gameObject);
        }
        /// <summary>
        /// Clicking the selected card deselects it, and a non-targetable item skips selection and
        /// goes to the confirmation prompt. Otherwise the previous selection is dropped, then this
        /// card is selected and the arrow is placed on it and shown.
        /// </summary>
        private void OnClickedItem(SpawnedItem spawnedItem)
        {
            if (spawnedItem == selectedSpawnedItem)
            {
                DeselectCurrentItem();
                return;
            }
            
            if (spawnedItem.itemInstance.IsNonTargetable)
            {
                UseNonTargetableItem(spawnedItem.itemInstance);
                return;
            }

            DeselectCurrentItem();

            selectedSpawnedItem = spawnedItem;
            bezierArrow.transform.position = selectedSpawnedItem.itemCardDisplayer.transform.position;
            bezierArrow.SetActive(true);
            // With a selection every card's navigation becomes None, so directional input cannot
            // move focus off the aimed card.
            UpdateItemButtonsNavigation();

            lastSelectedItem = selectedSpawnedItem;

            SoundsManager.PlaySound(SoundsManager.SoundsHolder.clickItem);
        }

        /// <summary>
        /// async void, so OnClickedItem returns before the prompt resolves; declining does nothing.
        /// The third argument is the same slot that ForceUseItemOnCreature fills with isPlayer1.
        /// </summary>
        private async void UseNonTargetableItem(ItemInstance item)
        {
            bool isConfirmed = await WindowManager.DisplayYesNoWarning(nonTargetableItemWarning);
            
            if (!isConfirmed)
                return;
            
            DecisionManager.Instance.RequestUseItem(item, null, true);

            OnUsedItem();
        }

        private void DeselectCurrentItem()
        {
            // The early return lets the many callers call this unconditionally.
            if (!IsItemSelected)
                return;
            
            selectedSpawnedItem = null;
            bezierArrow.SetActive(false);
            UpdateItemButtonsNavigation();
        }
        
        private BezierLineArrow bezierArrowScript;

        public void ScrollbarCallback(float value)
        {
            // Ignores value changes unless the user is dragging or holding the scrollbar, so other
            // scrolling keeps the selection.
            if (!scrollbar.IsDragging && !scrollbar.IsPointerHeld)
            {
                return;
            }
            
            // While held, 0.4 followed by 0.4 keeps the selection, and 0.4 followed by 0.35 drops
            // it.
            if (lastScrollValue >= 0 && lastScrollValue != value)
            { 
                DeselectCurrentItem();
            }
            lastScrollValue = value;
        }

        /// <summary>
        /// Handle STUPID BUTTONS SELECTION STUPID THINGS STUPID WHY DOES IT DO THAT STUPID UNITY WHAT THE HECK
        /// </summary>
        private void UpdateItemButtonsNavigation()
        {
            // Open with a selection gives None, open without one gives Automatic, and closed gives
            // None, so closed cards never take navigation focus.
            foreach (SpawnedItem spawnedItem in spawnedItems)
            {
                var itemCardButton = spawnedItem.itemCardDisplayer.CardPressedHandler.CardButton;
                if (IsInventoryDisplayed)
                {
                    Navigation buttonNavigation = itemCardButton.navigation;
                    buttonNavigation.mode = IsItemSelected ? Navigation.Mode.None : Navigation.Mode.Automatic;
            
                    itemCardButton.navigation = buttonNavigation;
                }
                else
                {
                    Navigation buttonNavigation = itemCardButton.navigation;
                    buttonNavigation.mode = Navigation.Mode.None;
                    itemCardButton.navigation = buttonNavigation;
                }
            }
        }

        private bool CanShowInventory()
        {
            var boardDisplayManager = BoardDisplayManager.Instance;

            BoardDisplayManager.DisplayMode displayMode = boardDisplayManager.CurrentDisplayMode;
            // Turn progress or another menu blocks both sides; the left holder check and the
            // waiting check below apply only to the main side.
            if (displayMode == BoardDisplayManager.DisplayMode.TurnProgress || displayMode == BoardDisplayManager.DisplayMode.OtherMenu)
            {
                return false;
            }
            
            if (!HoldersDisplayManager.Instance.IsLeftHolderShown && isMainInventoryInstance)
            {
                return false;
            }

            if (displayMode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer && isMainInventoryInstance)
            {
                return false;
            }

            // A card held by drag and drop blocks both sides.
            if (DragDropManager.Instance.IsCardHeld)
            {
                return false;
            }

            return true;
        }

        private void HideIfClickedOutside(GameObject panel)
        {
            bool IsMouseInInventoryZone()
            {
                return RectTransformUtility.RectangleContainsScreenPoint(panel.GetComponent<RectTransform>(), Input.mousePosition, Camera.main);
            }

            // With a gamepad this is always true; with a mouse, a held scrollbar blocks the close,
            // so releasing a scrollbar drag outside the panel leaves it open.
            bool IsNotUsingScrollbar()
            {
                if (!InputManager.Instance.IsUsingMouse)
                    return true;

                if (scrollbar != null && scrollbar.IsPointerHeld)
                {
                    return false;
                }
                return true;
            }

            // The reason for gamepad check is that you can't click on anything anyway, right? so you can only use the inventory button or cancel
            if (!InputManager.Instance.IsUsingMouse)
                return;

            if (!isMainInventoryInstance)
                return;

            // Fires on mouse release outside the panel rect. panel.activeSelf stops it once the
            // slide-out tween has deactivated the canvas.
            if (Input.GetKeyUp(KeyCode.Mouse0) && panel.activeSelf && !IsMouseInInventoryZone() && IsNotUsingScrollbar())
            {
                // The branch follows the board's display mode, not IsItemSelected directly: in
                // item-selected mode a click outside deselects, otherwise it closes.
                if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.InventoryItemSelected)
                {
                    DeselectCurrentItem();
                }
                else
                {
                    HideInventory();
                }
            }
        }

        /// <summary>
        /// Plays a scripted use: selects and zooms the card, drives the arrow with a fake pointer
        /// from the card to the target, then requests the use and closes. The item must already be
        /// spawned in this panel.
        /// </summary>
        public async Task ForceUseItemOnCreature(ItemInstance item, CreatureInstance target, bool isPlayer1)
        {
            if (item.IsNonTargetable)
                return;
            
            AutoScrollRect autoScrollRect = inventoryCanvas.GetComponentInChildren<AutoScrollRect>();
            
            // Clearing first makes OnClickedItem select this item instead of toggling it off when
            // it was already selected.
            DeselectCurrentItem();
            SpawnedItem spawnedItemToUse = spawnedItems.FirstOrDefault(x => x.itemInstance == item);
            // Keeps the scroll rect focused on this card until the animation ends.
            autoScrollRect.overrideSelectedGameObject = spawnedItemToUse.itemCardDisplayer.CardDragger.gameObject;

            OnClickedItem(spawnedItemToUse);

            spawnedItemToUse.itemCardDisplayer.CardAnimator.Zoom();

            bezierArrowScript.useFakeMousePosition = true;
            bezierArrowScript.fakeMouseToWorldPosition = spawnedItemToUse.itemCardDisplayer.transform.position;
            
            Transform targetTransform = BoardDisplayManager.Instance.GetCardRectTransform(target);
            var targetCardDisplayer = BoardDisplayManager.Instance.GetCardDisplayer(target);

            await UniTask.Delay(200);
            // Moves the fake pointer to the target over 1 s; once it is within 40 units of the
            // target in x and y, the target card is forced into its selected state.
            await DOTween.To(
                () => bezierArrowScript.fakeMouseToWorldPosition,
                x =>
                {
                    bezierArrowScript.fakeMouseToWorldPosition = x;
                    
                    if (Vector2.Distance(x, targetTransform.position) < 40)
                    {
                        targetCardDisplayer.ButtonSelectedHandler.ForceSelect = true;
                    }
                },
                (Vector2) targetTransform.position, 1f)
                .SetEase(Ease.InOutCubic, 3f)
                .AsyncWaitForCompletion();
            await UniTask.Delay(100);

            autoScrollRect.overrideSelectedGameObject = null;

            // The use is requested before OnUsedItem deselects and schedules the hide; the fake
            // pointer and forced select are reset last.
            DecisionManager.Instance.RequestUseItem(item, target, isPlayer1);

            OnUsedItem();
            bezierArrowScript.useFakeMousePosition = false;
            targetCardDisplayer.ButtonSelectedHandler.ForceSelect = false;
        }

        public void ShowInventory()
        {
            // When already open, the sound is skipped but the toggle still runs and restarts the
            // show sequence.
            if (!CanShowInventory())
                return;

            if (!isInventoryDisplayed)
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.openInventory);
            }

            // Any card held on the board is released before the board is hidden.
            DragDropManager.Instance.CancelHold();  // to not zoom into item being dragged after hiding board

            ToggleInventoryDisplay(true);
        }

        /// <summary>
        /// Has no precondition check, so calling it while closed still runs the hide sequence.
        /// </summary>
        public void HideInventory()
        {
            if (isInventoryDisplayed)
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.closeInventory);
            }
            ToggleInventoryDisplay(false);
        }
        
        /// <summary>
        /// The flag and camera offset change immediately, so IsInventoryDisplayed flips before the
        /// canvas moves. StopAllCoroutines cancels a pending show or hide, and every other
        /// coroutine on this component.
        /// </summary>
        private void ToggleInventoryDisplay(bool enabled)
        {
            bool val = enabled;
            
            this.isInventoryDisplayed = val;

            if (val)
            {
                dynamicCamera.generalPositionOffset = openInventoryCameraOffset;
            }
            else
            {
                dynamicCamera.generalPositionOffset = Vector2.zero;
            }

            StopAllCoroutines();

            IEnumerator routine()
            {
                // Opening refreshes the holders first and slides the canvas in 0.1 s later;
                // closing slides out first and refreshes the holders 0.1 s later.
                if (val)
                {
                    HoldersDisplayManager.Instance.RefreshHoldersDisplay();
                    yield return new WaitForSeconds(0.1f);
                    ToggleInventoryCanvas(val);
                }
                else
                {
                    ToggleInventoryCanvas(val);
                    yield return new WaitForSeconds(0.1f);
                    HoldersDisplayManager.Instance.RefreshHoldersDisplay();
                }

                UpdateItemButtonsNavigation();
                if (enabled)
                {
                    // With a gamepad, focus goes to the last selected card if it is still present,
                    // otherwise to the first card; with a mouse nothing is focused.
                    if (!InputManager.Instance.IsUsingMouse && spawnedItems.Count > 0)
                    {
                        GameObject selectionObj = spawnedItems[0].itemCardDisplayer.CardDragger.gameObject;

                        if (spawnedItems.Contains(lastSelectedItem))
                            selectionObj = lastSelectedItem.itemCardDisplayer.CardDragger.gameObject;
                        
                        InputManager.SelectGameObject(selectionObj);
                    }
                }
                else
                {
                    // On close, deselection waits until the end of the routine, after the 0.1 s
                    // delay.
                    DeselectCurrentItem();
                }
            }

            StartCoroutine(routine());
        }
        
        /// <summary>
        /// Show jumps to the current position plus the offset and tweens to the resting position.
        /// With rest (500,300) and offset (-50,0), a panel hidden at (450,300) restarts from
        /// (400,300). Hide tweens to the current position plus the offset and deactivates on
        /// completion. DOKill first stops any tween still running in the other direction.
        /// </summary>
        private void ToggleInventoryCanvas(bool enable)
        {
            if (enable)
            {
                inventoryCanvas.transform.position = inventoryCanvas.position + (Vector3) inventoryHiddenPositionOffset;
                inventoryCanvas.gameObject.SetActive(true);
                inventoryCanvas.DOKill();
                inventoryCanvas.DOMove(initialInventoryCanvasPosition, showDuration).SetEase(Ease.OutBack, 0.5f);
            }
            else
            {
                inventoryCanvas.DOKill();
                inventoryCanvas.DOMove(inventoryCanvas.position + (Vector3) inventoryHiddenPositionOffset, hideDuration).SetEase(Ease.OutSine).OnComplete(() =>
                {
                    inventoryCanvas.gameObject.SetActive(false);
                });
            }
        }
    }
}
