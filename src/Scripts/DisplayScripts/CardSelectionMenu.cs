using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace DisplayScripts
{
    public class CardSelectionMenu : MonoBehaviour, ICardHolder
    {
        [SerializeField] private GameObject menuPanel; // Raw menu panel, a canvas group that contains the entire menu
        [SerializeField] private Transform contentParent; // Parent of the cards
        [SerializeField] private GameObject emptyCardParentPrefab; // Empty card parent prefab
        [SerializeField] private GameObject confirmButton; // Confirm button for the menu, used for multi-select
        [SerializeField] private GameObject randomButton; // Random button for the menu
        [SerializeField] private TextMeshProUGUI menuTitle; // Title of the menu
        [SerializeField] private TextMeshProUGUI nothingToShowText; // Text to show when there's nothing to show
        [SerializeField] private LocalizedString defaultNothingToShowTextString; // Default text to show when there's nothing to show
        [SerializeField] private ScrollbarDragDetector scrollbarDragDetector; // Detector for scrollbar dragging

        private List<(GameObject cardObject, AbstractCardDisplayer cardDisplayer)> spawnedCards = new(); // List of spawned card objects and their displayers
        private List<(GameObject cardObject, AbstractCardDisplayer cardDisplayer)> selectedCards = new(); // List of selected card objects and their displayers
        private CanvasGroup canvasGroup; // Canvas group of the menu panel
        private ScrollRect menuScrollRect; // Scroll rect of the menu panel

        // Bouncing back up actions for other classes to hook into
        public Action<CardInstance, AbstractCardDisplayer> OnCardClickedAction;
        public Action<CardInstance, AbstractCardDisplayer> OnCardHoveredAction;

        private MenuSettings currentMenuSettings; // Current menu settings
        private TaskCompletionSource<List<CardInstance>> completeSelectionTask = null; // Task to complete the selection
        private bool isMenuOpen = false; // Flag to check if the menu is open
        public bool IsMenuOpen => isMenuOpen; // Getter for the menu open flag
        public List<(GameObject, AbstractCardDisplayer)> SpawnedCards => spawnedCards; // Getter for the spawned cards
        private AbstractCardDisplayer hoveredCard = null; // Currently hovered card

        private void Start()
        {
            canvasGroup = menuPanel.GetComponent<CanvasGroup>();
            menuScrollRect = menuPanel.GetComponentInChildren<ScrollRect>();
        }

        private void Update()
        {
            if (IsMenuOpen)
            {
                if (InputManager.CancelAction.WasPerformedThisFrame() && !RightClickPanel.Instance.IsMenuOpen)
                {
                    CancelButton();
                }

                if (InputManager.RightClickMenuAction.WasPerformedThisFrame() && !InputManager.Instance.IsUsingMouse && !RightClickPanel.Instance.IsMenuOpen)
                {
                    OpenRightClickMenuForHighlightedCard();
                }

                // Disable interaction with the menu when the right click panel is open
                if (RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen)
                {
                    canvasGroup.interactable = false;
                }
                else
                {
                    canvasGroup.interactable = true;
                }
            }
        }

        /// <summary>
        /// Ask the player to select a card from a list of cards
        /// </summary>
        /// <param name="cards">The list of cards to select from</param>
        /// <param name="menuSettings">The settings to use for the menu</param>
        public async Task<List<T>> AskForCardSelection<T>(List<T> cards, MenuSettings menuSettings = null) where T : CardInstance
        {
            completeSelectionTask = new TaskCompletionSource<List<CardInstance>>();
            ShowCardSelectionMenu(cards, menuSettings);
            await UniTask.WaitForEndOfFrame(); // Wait for the next frame to ensure the cards are spawned
            if (!InputManager.Instance.IsUsingMouse && spawnedCards.Count > 0)
            {
                InputManager.SelectGameObject(spawnedCards[0].cardDisplayer.CardDragger.Button.gameObject);
            }

            // Wait for the task to be completed
            await completeSelectionTask.Task;
            completeSelectionTask = null; // Reset the task
            return selectedCards.Select(x => (T)x.cardDisplayer.DisplayedCardInstance).ToList();
        }

        /// <summary>
        /// Show the card selection menu with the specified cards
        /// </summary>
        private void ShowCardSelectionMenu<T>(List<T> cards, MenuSettings menuSettings = null) where T : CardInstance
        {
            if (menuSettings == null)
            {
                menuSettings = new MenuSettings();
            }
            currentMenuSettings = menuSettings;

            ClearSpawnedCards();
            int i = 0;
            foreach (CardInstance cardInstance in cards)
            {
                AddCardToMenu(cardInstance, i);
                i++;
            }
            selectedCards.Clear();
            nothingToShowText.gameObject.SetActive(menuSettings.allowNothingToShowText && spawnedCards.Count == 0);
            nothingToShowText.text = menuSettings.nothingToShowTextOverride != null ? menuSettings.nothingToShowTextOverride.GetLocalizedString() : defaultNothingToShowTextString.GetLocalizedString();

            if (!IsMenuOpen)
            {
                ToggleMenu(true); // Show the menu
            }
            else
            {
                RefreshMenuAppearanceBasedOnSettings(); // Refresh the menu appearance based on the settings
            }
        }

        /// <summary>
        /// Open the right click menu for a creature card displayer in selection mode
        /// </summary>
        private void OpenRightClickMenu(CreatureCardDisplayer creatureCardDisplayer)
        {
            try
            {
                RightClickPanel.Instance.ShowRightClickPanel(creatureCardDisplayer);
            }
            catch (Exception e)
            {
                Debug.LogError("Error opening right click menu from selection menu: " + e);
            }
        }
        
        /// <summary>
        /// Check if two lists of cards contain the same card
        /// </summary>
        private bool DoListsContainTheSameCards(List<CardInstance> list1, List<CardInstance> list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int j = 0; j < list1.Count; j++)
            {
                if (!list2.Contains(list1[j]))
                {
                    return false;
                }
            }
            return true;
        }

        private void OpenRightClickMenuForHighlightedCard()
        {
            if (hoveredCard == null)
            {
                return;
            }
            hoveredCard.ButtonSelectedHandler.onCardRightClick?.Invoke();
        }
        
        /* Menu buttons */

        /// <summary>
        /// Confirm the selected cards when the confirm button is clicked, only for multi-select
        /// </summary>
        public void ConfirmButton()
        {
            CompleteSelection();
        }
        
        /// <summary>
        /// Select a random card when the random button is clicked
        /// </summary>
        public void RandomButton()
        {
            if (currentMenuSettings?.showRandomButton == false)
            {
                return;
            }
            if (spawnedCards == null || spawnedCards.Count == 0)
            {
                return;
            }

            var randomCard = spawnedCards[UnityEngine.Random.Range(0, spawnedCards.Count)];
            OnCardPressed(randomCard);
        }
        
        /// <summary>
        /// Cancel the selection
        /// </summary>
        public void CancelButton()
        {
            if (currentMenuSettings?.allowCancel == false)
            {
                return;
            }
            if (scrollbarDragDetector.IsDragging || scrollbarDragDetector.IsPointerHeld)
            {
                return;
            }

            selectedCards.Clear();
            CompleteSelection();
        }

        /// <summary>
        /// Cancel the selection and close the menu
        /// Used when there are exceptions to prevent waiting for a result that never comes
        /// </summary>
        public void ForceCancelSelection()
        {
            selectedCards.Clear();
            CompleteSelection();
            if (isMenuOpen)
            {
                ToggleMenu(false);
            }
        }

        /// <summary>
        /// Remove a card from the menu after it has already been displayed
        /// </summary>
        public async Task RemoveCardFromMenu(CardInstance card)
        {
            var cardToRemove = spawnedCards.FirstOrDefault(x => x.cardDisplayer.DisplayedCardInstance == card);
            if (cardToRemove.cardObject != null)
            {
                spawnedCards.Remove(cardToRemove);
                if (card is CreatureInstance)
                {
                    await cardToRemove.cardDisplayer.CardAnimator.DeathAnimation();
                }
                else
                {
                    await cardToRemove.cardDisplayer.CardAnimator.PopOutCard(Ease.OutQuad);
                }
                Destroy(cardToRemove.cardObject.transform.parent.gameObject);
            }
        }

        /// <summary>
        /// Add a card to the menu after it has already been displayed
        /// </summary>
        public void AddCardToMenu(CardInstance card, int index = 0)
        {
            // Instantiate a parent for the card
            GameObject parent = Instantiate(emptyCardParentPrefab, contentParent);
            var cardObjects = CardFactory.Instance.InstantiateCard(card, parent.transform, this);
            GameObject cardObject = cardObjects.Item1;
            AbstractCardDisplayer cardDisplayer = cardObjects.Item2;
            InitializeCardDisplayer(cardDisplayer);
            
            if (!InputManager.Instance.IsUsingMouse)
            {
                if (index > 0)
                    cardDisplayer.CardAnimator.PopInCard(0.85f);
            }
            else
            {
                cardDisplayer.CardAnimator.PopInCard(0.85f);
            }

            spawnedCards.Add((cardObject, cardDisplayer));
        }

        /// <summary>
        /// Initialize the card displayer with the necessary settings
        /// </summary>
        private void InitializeCardDisplayer(AbstractCardDisplayer cardDisplayer)
        {
            var cardObject = cardDisplayer.transform.parent.gameObject; // Card parent is the raw card object in the menu
            cardDisplayer.CardPressedHandler.onCardPressed += () => OnCardPressed((cardObject, cardDisplayer));
            cardDisplayer.ButtonSelectedHandler.onCardSelected += () => OnCardHovered(cardDisplayer);
            cardDisplayer.ButtonSelectedHandler.onCardUnselected += () => OnCardUnhovered(cardDisplayer);
            cardDisplayer.CardDragger.allowDrag = false;
            ((BetterButton)cardDisplayer.CardDragger.Button).onlyAllowNavigationWithinParentCanvas = currentMenuSettings.onlyAllowNavigationWithinParentCanvas;
            ((BetterButton)cardDisplayer.CardDragger.Button).allowNanigationWithinGrandparentCanvas = true; // To not restrict navigation deeper than the first level of children
            ((BetterButton)cardDisplayer.CardDragger.Button).makeNonInteractableWhenObstructed = true;
            cardDisplayer.CardAnimator.overrideSortingLayer = SortingLayer.NameToID("Foreground"); // Set the sorting layer to the foreground, to render above the background
        
            var creatureCardDisplayer = cardDisplayer as CreatureCardDisplayer;
            if (creatureCardDisplayer != null)
            {
                creatureCardDisplayer.SetAttacksSelectionNavigation(false);
                creatureCardDisplayer.IsFoodPreferenceCensored = currentMenuSettings.censorFoodPreference;
                creatureCardDisplayer.ButtonSelectedHandler.onCardRightClick += () => OpenRightClickMenu(creatureCardDisplayer);
                var cardScroller = creatureCardDisplayer.GetComponentInChildren<CardScroller>();
                if (!cardScroller.IsContentOverflowing())
                {
                    TransferCardScrollToMenuScroll(creatureCardDisplayer);
                }
            }
            else
            {
                var itemCardDisplayer = cardDisplayer as ItemCardDisplayer;
                if (itemCardDisplayer != null)
                {
                    TransferCardScrollToMenuScroll(itemCardDisplayer);
                }
            }
        }

        void ICardHolder.ReplaceCard(AbstractCardDisplayer oldCard, AbstractCardDisplayer newCard)
        {
            int cardIndex = spawnedCards.FindIndex(x => x.cardDisplayer == oldCard);
            var cardInfo = spawnedCards.FirstOrDefault(x => x.cardDisplayer == oldCard);
            cardInfo.cardObject = newCard.transform.parent.gameObject;
            cardInfo.cardDisplayer = newCard;
            if (cardIndex >= 0)
            {
                spawnedCards[cardIndex] = cardInfo;
            }
            InitializeCardDisplayer(newCard);
        }

        /// <summary>
        /// Transfer the status scroll to the menu scroll
        /// </summary>
        private void TransferCardScrollToMenuScroll(AbstractCardDisplayer cardDisplayer)
        {
            if (cardDisplayer is ItemCardDisplayer)
            {
                // Do not cover the CardScroller since that may allow scrolling with the triggers without selecting the card
                var passOnPointerEvent = cardDisplayer.gameObject.GetComponentInChildren<PassOnPointerEvent>();
                if (passOnPointerEvent != null && menuScrollRect != null)
                {
                    passOnPointerEvent.passDownScrollEvent = true;
                    passOnPointerEvent.parentScrollRectOverride = menuScrollRect;
                }
            }
            else if (cardDisplayer is CreatureCardDisplayer)
            {
                // Also for all of the status icons
                var passOnPointerEvent = ((CreatureCardDisplayer)cardDisplayer).GetComponentsInChildren<PassOnPointerEvent>();
                foreach (var passOnPointerEvent2 in passOnPointerEvent)
                {
                    passOnPointerEvent2.passDownScrollEvent = true;
                    passOnPointerEvent2.parentScrollRectOverride = menuScrollRect;
                }
            }
        }

        /// <summary>
        /// Get the card displayer for a card instance
        /// </summary>
        public AbstractCardDisplayer GetCardDisplayer(CardInstance card)
        {
            return spawnedCards.FirstOrDefault(x => x.cardDisplayer.DisplayedCardInstance == card).cardDisplayer;
        }


        /* Card selection and deselection and complete selection */

        /// <summary>
        /// Complete the card selection and close the menu
        /// </summary>
        private void CompleteSelection()
        {
            completeSelectionTask?.SetResult(selectedCards.Select(x => x.cardDisplayer.DisplayedCardInstance).ToList());
            if (currentMenuSettings?.dontCloseMenuOnSelection == true && selectedCards.Count > 0)
            {
                return;
            }
            ToggleMenu(false); // Hide the menu
        }

        /// <summary>
        /// Clear the spawned cards and destroy them
        /// </summary>
        private void ClearSpawnedCards()
        {
            foreach (var (cardObject, _) in spawnedCards)
            {
                Destroy(cardObject.transform.parent.gameObject);
            }
            spawnedCards.Clear();
        }

        /// <summary>
        /// Card was pressed, select it
        /// </summary>
        private void OnCardPressed((GameObject cardObject, AbstractCardDisplayer cardDisplayer) pressedCard)
        {
            // Disable interaction from the menu when the right click panel is open
            if (RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen)
            {
                return;
            }
            
            if (selectedCards.Contains(pressedCard))
            {
                UnselectCard(pressedCard);
                return;
            }
            
            OnCardClickedAction?.Invoke(pressedCard.cardDisplayer.DisplayedCardInstance, pressedCard.cardDisplayer);
            
            if (currentMenuSettings.maxNumberOfCards == 0) // No max number of cards, so no need to select
            {
                return;
            }
            
            if (selectedCards.Count >= currentMenuSettings.maxNumberOfCards)
            {
                var firstCard = selectedCards[0];
                UnselectCard(firstCard);
            }
            
            SelectCard(pressedCard);
            if (currentMenuSettings.maxNumberOfCards == 1)
            {
                CompleteSelection(); // One card selected, complete selection automatically
            }
        }

        /// <summary>
        /// Card was hovered, invoke the hover action
        /// </summary>
        private void OnCardHovered(AbstractCardDisplayer cardDisplayer)
        {
            hoveredCard = cardDisplayer;
            OnCardHoveredAction?.Invoke(cardDisplayer.DisplayedCardInstance, cardDisplayer);
        }

        /// <summary>
        /// Card was unhovered, invoke the hover action with null
        /// </summary>
        private void OnCardUnhovered(AbstractCardDisplayer cardDisplayer)
        {
            if (hoveredCard == cardDisplayer)
            {
                hoveredCard = null;
                OnCardHoveredAction?.Invoke(null, null);
            }
        }
        
        /// <summary>
        /// Unselect a card
        /// </summary>
        private void UnselectCard((GameObject cardObject, AbstractCardDisplayer cardDisplayer) card)
        {
            if (selectedCards.Contains(card))
            {
                selectedCards.RemoveAt(selectedCards.FindIndex(x => x.cardObject == card.cardObject));
                card.cardDisplayer.ToggleCardChosen(false);
            }
        }
        
        /// <summary>
        /// Select a card
        /// </summary>
        private void SelectCard((GameObject cardObject, AbstractCardDisplayer cardDisplayer) card)
        {
            selectedCards.Add(card);
            card.cardDisplayer.ToggleCardChosen(true);
        }
        
        /* Util */

        /// <summary>
        /// Update menu changeable elements based on the menu settings
        /// </summary>
        private void RefreshMenuAppearanceBasedOnSettings()
        {
            confirmButton.SetActive(currentMenuSettings.maxNumberOfCards > 1 || currentMenuSettings.maxNumberOfCards == 0);
            randomButton.SetActive(currentMenuSettings.showRandomButton);
            menuTitle.text = currentMenuSettings.title;
        }
        
        /// <summary>
        /// Toggle the menu visibility with a fade animation
        /// </summary>
        private void ToggleMenu(bool enable)
        {
            if (currentMenuSettings == null)
            {
                Debug.LogError("ToggleMenu Error: Menu settings are null");
                return;
            }
            if (canvasGroup == null)
            {
                canvasGroup = menuPanel.GetComponent<CanvasGroup>();
            }
            isMenuOpen = enable; // Since callback is done after the animation, set it here
            RefreshMenuAppearanceBasedOnSettings();
            canvasGroup.DOKill();
            if (enable)
            {
                menuPanel.SetActive(true);
                canvasGroup.DOFade(1, 0.25f).From(0).SetUpdate(true);
            }
            else
            {
                canvasGroup.DOFade(0, 0.1f).From(1).SetUpdate(true).OnComplete(() =>
                {
                    menuPanel.SetActive(false);
                });
                OnCardClickedAction = null;
                OnCardHoveredAction = null;
            }
        }

        public class MenuSettings
        {
            public int maxNumberOfCards = 1; // 0 for unlimited
            public string title = ""; // Title of the menu
            public bool showRandomButton = false; // Show the random button
            public bool allowCancel = true; // Allow cancel button
            public bool allowNothingToShowText = true; // For debug purposes from Admin Menu only, since it should always be true for real players
            public LocalizedString nothingToShowTextOverride = null; // Override the default text to show when there's nothing to show, if used at all
            public bool onlyAllowNavigationWithinParentCanvas = true; // Only allow navigation within the parent canvas
            public bool dontCloseMenuOnSelection = false; // Don't close the menu when a card is selected, for multi-select
            public bool censorFoodPreference = false; // Censor food preference for creature cards
        }
    }
}
