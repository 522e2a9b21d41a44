/*
 * Serialized component references left empty in the inspector are filled from the card's hierarchy
 * in Awake, so each getter returns either the inspector value or the first matching component
 * found on the card or its children. CardHolder and the two animation flags are plain settable
 * state that other code reads and writes. Subclasses provide DisplayedCardInstance and the
 * chosen-state visual.
 */
using UnityEngine;

namespace DisplayScripts
{
    // The base of a card's display (creature or item): its parts, its holder and its appear/disappear state
    public abstract class AbstractCardDisplayer : MonoBehaviour
    {
        [SerializeField] private ButtonSelectedHandler buttonSelectedHandler;
        [SerializeField] private CardAnimator cardAnimator;
        [SerializeField] private CardDragger cardDragger;
        [SerializeField] private CardPressedHandler cardPressedHandler;
        [SerializeField] private CardShaderManager cardShaderManager;

        public ButtonSelectedHandler ButtonSelectedHandler => buttonSelectedHandler;
        public CardAnimator CardAnimator => cardAnimator;
        public CardDragger CardDragger => cardDragger;
        public CardPressedHandler CardPressedHandler => cardPressedHandler;
        public CardShaderManager CardShaderManager => cardShaderManager;

        public ICardHolder CardHolder { get; set; }
        public bool IsPlayingAppearAnimation { get; set; }
        public bool IsPlayingDisappearAnimation { get; set; }

        public abstract CardInstance DisplayedCardInstance { get; }

        // Shows whether the card is among the chosen ones of a selection
        public abstract void ToggleCardChosen(bool chosen);

        /// <summary>
        /// Runs before any Start. A reference that is still null after this means no such component
        /// exists on the card or its children.
        /// </summary>
        private void Awake()
        {
            // Passing true includes inactive children, so parts hidden at spawn are still found.
            if (buttonSelectedHandler == null) buttonSelectedHandler = GetComponentInChildren<ButtonSelectedHandler>(true);
            if (cardAnimator == null) cardAnimator = GetComponentInChildren<CardAnimator>(true);
            if (cardDragger == null) cardDragger = GetComponentInChildren<CardDragger>(true);
            if (cardPressedHandler == null) cardPressedHandler = GetComponentInChildren<CardPressedHandler>(true);
            if (cardShaderManager == null) cardShaderManager = GetComponentInChildren<CardShaderManager>(true);
        }
    }
}
