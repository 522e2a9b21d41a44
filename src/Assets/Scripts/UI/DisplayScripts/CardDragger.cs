/*
 * Lets a card be dragged by handing its canvas RectTransform to DragDropManager, either from Unity
 * drag events or from StartDrag, after a chain of game-state checks. Each frame it also sets
 * whether the card canvas blocks raycasts. While this card is the one held, it swaps the button's
 * target graphic to a drag colour and the selected sprite. Start caches the CanvasGroup, Button,
 * card displayer and the original highlight sprite and colour that these per-frame updates rely
 * on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DisplayScripts
{
    public class CardDragger : MonoBehaviour, IDragHandler
    {
        [SerializeField]
        private RectTransform cardCanvas;
        private CanvasGroup canvasGroup;

        public bool allowDrag = true;

        /// <summary>
        /// The cached button is returned when it is set; before Start it falls back to
        /// GetComponent.
        /// </summary>
        public Button Button => button ?? GetComponent<Button>();
        private Button button;

        private AbstractCardDisplayer cardDisplayer;

        /// <summary>
        /// This reads the cached field directly, so it is only usable after Start, and the button's
        /// targetGraphic must be an Image.
        /// </summary>
        public Image HighlightIndicator => (Image)button.targetGraphic;

        private Sprite originalHighlightIndicatorSprite;
        private Color originalHighlightIndicatorColor;

        public Color highlightIndicatorDragColor = Color.cyan;

        private void Start()
        {
            canvasGroup = cardCanvas.GetComponent<CanvasGroup>();
            button = GetComponent<Button>();

            cardDisplayer = cardCanvas.GetComponentInChildren<AbstractCardDisplayer>();

            originalHighlightIndicatorSprite = HighlightIndicator.sprite;
            originalHighlightIndicatorColor = HighlightIndicator.color;
        }

        private void Update()
        {
            // Interactivity is recomputed every frame so raycast blocking follows state changes
            // without any events.
            ToggleCanvasInteractivity(IsInteractable());

            UpdateHighlightIndicatorColor();
        }

        private void UpdateHighlightIndicatorColor()
        {
            // Only the card being held shows the drag colour and the button's selected sprite;
            // every other card gets its saved originals back.
            if (DragDropManager.Instance.CurrentHeldCardDragger == this)
            {
                HighlightIndicator.color = highlightIndicatorDragColor;

                HighlightIndicator.sprite = button.spriteState.selectedSprite;
            }
            else
            {
                HighlightIndicator.color = originalHighlightIndicatorColor;
                HighlightIndicator.sprite = originalHighlightIndicatorSprite;
            }
        }

        public void StartDrag()
        {
            ApplyDrag();
        }

        public void OnStopHolding()
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Right-button drags are ignored; any other button drags the card.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }

            ApplyDrag();

        }

        private void ApplyDrag()
        {
            if (IsDragAllowed() == false)
            {
                return;
            }

            DragDropManager.Instance.DragCard(cardCanvas);

        }

        /// <summary>
        /// Each blocking state returns false. A manager whose instance is null skips its checks,
        /// and allowDrag decides only when nothing blocks.
        /// </summary>
        private bool IsDragAllowed()
        {
            if (InventoryDisplayManager.IsAnyInventoryDisplayed)
            {
                return false;
            }

            if (RetreatWhistleManager.Instance != null)
            {
                if (RetreatWhistleManager.Instance.IsWhistleEnabled)
                {
                    return false;
                }
            }

            if (BoardDisplayManager.Instance != null)
            {
                if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.TurnProgress)
                {
                    return false;
                }
                if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer)
                {
                    return false;
                }
                if (BoardDisplayManager.Instance.IsPlayingTameAttemptAnimation)
                {
                    return false;
                }

                if (!BoardDisplayManager.Instance.IsAllowedToTakeAction())
                {
                    return false;
                }
            }


            if (DialogueBoxManager.Instance != null)
            {
                if (DialogueBoxManager.Instance.IsDialogueBoxShown)
                {
                    return false;
                }
            }

            if (RightClickPanel.Instance != null)
            {
                if (RightClickPanel.Instance.IsMenuOpen)
                {
                    return false;
                }
            }

            return allowDrag;
        }

        /// <summary>
        /// These checks control raycast blocking rather than dragging. While any card is held, this
        /// card included, or the input is not a mouse, the canvas stops catching pointer events.
        /// </summary>
        private bool IsInteractable()
        {
            if (DragDropManager.Instance.IsCardHeld)
            {
                return false;
            }

            if (BoardDisplayManager.Instance != null)
            {
                var mode = BoardDisplayManager.Instance.CurrentDisplayMode;

                if (mode == BoardDisplayManager.DisplayMode.TurnProgress || mode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer) { return false; }
            }

            if (InputManager.Instance.IsUsingMouse == false)
            {
                return false;
            }


            if (cardDisplayer != null)
            {
                // Cards playing their appear or disappear animation also ignore pointer input.
                if (cardDisplayer.IsPlayingAppearAnimation || cardDisplayer.IsPlayingDisappearAnimation) { return false; }
            }


            return true;
        }

        private void ToggleCanvasInteractivity(bool enable)
        {
            // With blocksRaycasts off, the card canvas and its children receive no pointer
            // raycasts, so hover and drag events stop reaching them.
            canvasGroup.blocksRaycasts = enable;
        }
    }
}
