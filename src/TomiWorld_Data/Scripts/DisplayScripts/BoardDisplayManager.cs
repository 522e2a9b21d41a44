/*
 * Drives the battle screen's card views: each on-screen card is a SpawnedCard record linking a
 * CreatureInstance to its CreatureCardDisplayer, with a committed slot (-1 for hand cards) and a
 * temporary slot used for drag previews. Battle code calls the public methods to spawn, move,
 * teleport, kill, hide, retreat or discard cards and to await their animations, while
 * ForceRefreshEntireBoard rebuilds every view from a BattleState. Player drags reported by
 * DragDropManager shuffle neighbouring cards' temporary slots, and a drop turns that preview into
 * move and placement requests to DecisionManager instead of changing the lists directly. A
 * coroutine every 0.1 s derives a DisplayMode from turn and menu state and enables controller
 * navigation only on the buttons that mode allows, while Update handles attack-selection input and
 * repairs overlapping previews.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DisplayScripts
{
    /// <summary>
    /// Singleton component, assigned in Awake, that also implements ICardHolder so CardFactory can
    /// hand back a new displayer for an existing card through ReplaceCard.
    /// </summary>
    public class BoardDisplayManager : MonoBehaviour, ICardHolder
    {
        /// <summary>
        /// Local vertical offset added to the hand canvas's starting position when the hand is
        /// hidden; at -300 the hand slides 300 units below where it started.
        /// </summary>
        [SerializeField] private float hideHandMoveAwayDisplacement = -300;

        /// <summary>
        /// Each child is one enemy slot addressed by sibling index, so slot id i is GetChild(i);
        /// InitializeCardDroppersSlots walks this holder in step with the player holder, so it
        /// needs at least as many children.
        /// </summary>
        [SerializeField] private GameObject enemyCardPositionsHolder;

        /// <summary>
        /// Each child is one player slot addressed by sibling index; GetCardDropperPosition accepts
        /// only droppers whose slot is a direct child of this holder.
        /// </summary>
        [SerializeField] private GameObject playerCardPositionsHolder;

        /// <summary>
        /// Child 0 is a template hand slot that is only cloned, never filled; hand cards sit in
        /// children 1 to n, one card per slot.
        /// </summary>
        [SerializeField] private GameObject handPositionsHolder;


        /// <summary>
        /// Spawned under a card's root to show a floating number; used for both damage and heal
        /// values through its DamageNumberDisplayer.
        /// </summary>
        [SerializeField] private GameObject damageIndicatorPrefab;

        /// <summary>
        /// Spawned under a card's root to show a talent name; read through the same
        /// DamageNumberDisplayer type as the damage indicator.
        /// </summary>
        [SerializeField] private GameObject talentIndicatorPrefab;

        /// <summary>
        /// Plays the draw-in animation in PlayAppearAnimation and the fly-out animation in
        /// RetreatCreature.
        /// </summary>
        [SerializeField] private CardApparitionDisplayer cardApparitionDisplayer;

        /// <summary>
        /// Anchor passed to cardApparitionDisplayer when a card appears from the draw pile.
        /// </summary>
        [SerializeField] private RectTransform cardDrawApparitionParent;

        /// <summary>
        /// Anchor a retreating player card flies toward.
        /// </summary>
        [SerializeField] private RectTransform cardDiscardDisappearanceParent;

        /// <summary>
        /// Anchor a retreating enemy card flies toward.
        /// </summary>
        [SerializeField] private RectTransform enemyCardDiscardDisappearanceParent;

        /// <summary>
        /// While its menu is open, GetDisplayMode reports OtherMenu and card navigation is turned
        /// off.
        /// </summary>
        [SerializeField] public CardSelectionMenu cardSelectionMenu;

        [SerializeField] private UpcomingEnemyDisplayer upcomingEnemyDisplayer;

        [SerializeField] private SpecialBattleGraphicalEffectsManager specialBattleGraphicalEffectsManager;

        /// <summary>
        /// Set in Awake, so every other component can reach it from its own Start; a second
        /// instance would overwrite it.
        /// </summary>
        public static BoardDisplayManager Instance { get; private set; }

        /// <summary>
        /// Set from outside; while true it wins over every other condition in GetDisplayMode,
        /// hiding the hand and ending attack navigation.
        /// </summary>
        public bool isTurnInProgress;
        /// <summary>
        /// Set from outside; gives WaitingForOtherPlayer mode unless a menu is open or a turn is
        /// running.
        /// </summary>
        public bool isWaitingForOtherPlayer;

        /// <summary>
        /// Rebuilt from spawnedBoardCards on each read, so callers get a fresh list they may
        /// iterate while the source list changes.
        /// </summary>
        private List<SpawnedCard> SpawnedEnemyCards => spawnedBoardCards.Where(x => !x.playerSide).ToList();
        private List<SpawnedCard> SpawnedPlayerCards => spawnedBoardCards.Where(x => x.playerSide).ToList();
        public bool IsSelectingAttacks => isSelectingAttacks;
        public DisplayMode CurrentDisplayMode => currentDisplayMode;
        /// <summary>
        /// True only while the highlighted card is one of the hand cards; false when nothing is
        /// highlighted.
        /// </summary>
        public bool IsHoveringHandCard => spawnedHandCards.Contains(highlightedCard);
        public int NumberOfPlayerCardsOnBoard => SpawnedPlayerCards.Count;

        /// <summary>
        /// Every card on either side of the board; a record stays here during drag previews and is
        /// removed on kill, hide, retreat or destroy. Serialized, so with SpawnedCard marked
        /// Serializable its contents appear in the inspector.
        /// </summary>
        [SerializeField]
        private List<SpawnedCard> spawnedBoardCards = new List<SpawnedCard>();
        /// <summary>
        /// Cards in the local player's hand, in spawn order; their committed position is always -1.
        /// </summary>
        private List<SpawnedCard> spawnedHandCards = new List<SpawnedCard>();

        /// <summary>
        /// Found in Start as the Canvas on the hand holder's parent; slid away while a turn plays
        /// out.
        /// </summary>
        private Canvas handCanvas;
        /// <summary>
        /// Shown position of the hand canvas, captured in Start before any hide tween can move it.
        /// </summary>
        private Vector3 handCanvasInitialLocalPosition;
        /// <summary>
        /// Slots per side; it sets how many slot objects are activated and wired in Start and
        /// bounds every slot search and push, so changing it later doesn't re-wire droppers.
        /// </summary>
        public int MaxNumberOfSlots = 3;

        /// <summary>
        /// Player board card under the dragged card, recorded in OnDragHover; cleared every frame
        /// while nothing is held and when the pointer leaves that card's slot.
        /// </summary>
        private SpawnedCard hoveredCardToReplace;
        /// <summary>
        /// Card that last raised a selected event, from pointer hover or controller focus; attack
        /// navigation and the controller right-click act on it.
        /// </summary>
        private SpawnedCard highlightedCard;

        /// <summary>
        /// True while controller focus is inside the highlighted card's attack list; it keeps that
        /// card highlighted when its own button loses focus.
        /// </summary>
        private bool isSelectingAttacks;
        private DecisionManager decisionManager;
        public SpecialBattleGraphicalEffectsManager SpecialBattleGraphicalEffectsManager => specialBattleGraphicalEffectsManager;

        /// <summary>
        /// Mode from the last navigation refresh; GetDisplayMode reads it to decide how whistle and
        /// inventory conflict.
        /// </summary>
        private DisplayMode currentDisplayMode;

        /// <summary>
        /// Duration in seconds of the horizontal slides used for drag previews and their reversal.
        /// </summary>
        private float moveTweenSpeed = 0.3f;
        /// <summary>
        /// Kept in step with DragDropManager's hold events by the lambdas subscribed in Start;
        /// gives MoveCard mode.
        /// </summary>
        private bool isCardHeld;

        /// <summary>
        /// True from the start of PlayTameAttemptAnimation until its last shake ends.
        /// </summary>
        public bool IsPlayingTameAttemptAnimation { get; private set; }

        /// <summary>
        /// View record for one card. position is its committed slot (-1 in hand); temporaryPosition
        /// is where a drag preview shows it, and -1 on a board card means it is being held and has
        /// given up its slot.
        /// </summary>
        [Serializable]
        private class SpawnedCard
        {
            public CreatureInstance creature;
            public CreatureCardDisplayer creatureCardDisplayer;
            /// <summary>
            /// Relies on board cards never having a committed position of -1; a held board card
            /// keeps its slot here and only its temporaryPosition becomes -1.
            /// </summary>
            public bool IsHandCard => position == -1;
            public string DebugCreatureName => creature?.CreatureName ?? "Null";
            public int temporaryPosition = -1;
            public int position;
            public bool playerSide;
            /// <summary>
            /// Horizontal preview slide; killed before each new slide so two never run at once.
            /// </summary>
            public Tween moveTween;
            /// <summary>
            /// Slide back to the slot centre started by ResetCreatureDisplayPosition; killed before
            /// a new one starts.
            /// </summary>
            public Tween resetSlotPositionTween;
            /// <summary>
            /// When set, OnDragHover stops before pushing this card aside.
            /// </summary>
            public bool debugCantBeMoved;

            /// <summary>
            /// Both positions start equal, so a new card has no pending move.
            /// </summary>
            public SpawnedCard(CreatureInstance creature, CreatureCardDisplayer creatureCardDisplayer, int position, bool playerSide)
            {
                this.creature = creature;
                this.creatureCardDisplayer = creatureCardDisplayer;
                this.position = position;
                this.temporaryPosition = position;
                this.playerSide = playerSide;
            }

            public override string ToString()
            {
                // Used by the log message in TryToFixIncorrectPlacement; enemy cards get a suffix.
                return $"{creature?.CreatureName} ({position}) {(playerSide ? "" : "- ENEMY")}";
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Slots are activated and wired before the navigation routine starts, because that routine
        /// reads slot buttons, and the hand canvas position is stored before anything can hide it.
        /// </summary>
        private void Start()
        {
            InitializeCardDroppersSlots();

            decisionManager = DecisionManager.Instance;

            // The hand holder's direct parent must have a Canvas.
            handCanvas = handPositionsHolder.transform.parent.GetComponent<Canvas>();
            handCanvasInitialLocalPosition = handCanvas.transform.localPosition;

            StartNavigationUpdateRoutine();

            DragDropManager.Instance.OnStartHovering += OnDragHover;
            DragDropManager.Instance.OnStopHovering += OnStopHover;
            // Handlers on a multicast event run in subscription order, so isCardHeld is already
            // true when OnStartHoldingCard refreshes navigation and the mode comes out as
            // MoveCard; on release it is false before OnStopHoldingCard runs.
            DragDropManager.Instance.OnStartHolding += (t) => isCardHeld = true;
            DragDropManager.Instance.OnStartHolding += OnStartHoldingCard;
            DragDropManager.Instance.OnStopHolding += (t) => isCardHeld = false;
            DragDropManager.Instance.OnStopHolding += OnStopHoldingCard;
        }

        /// <summary>
        /// Per-frame controller input for attack navigation and the right-click menu, plus the
        /// placement repair pass.
        /// </summary>
        private void Update()
        {
            // Controller-only toggle: enters the highlighted card's attack list or leaves it.
            if (InputManager.AccessAttacksAction.WasPerformedThisFrame() && !InputManager.Instance.IsUsingMouse)
            {
                if (!isSelectingAttacks)
                {
                    StartNavigatingSelectedCardAttacks();
                }
                else
                {
                    StopNavigatingSelectedCardAttacks();
                }
            }

            // Controller equivalent of right-clicking the highlighted card, skipped while the
            // panel is already open.
            if (InputManager.RightClickMenuAction.WasPerformedThisFrame() && !InputManager.Instance.IsUsingMouse && !(RightClickPanel.Instance.IsMenuOpen))
            {
                OpenRightClickMenuForHighlightedCard();
            }

            // Runs after the toggle, so a start made this frame is undone at once if the mouse is
            // in use, an inventory is shown or a turn is running.
            if (InputManager.CancelAction.WasPerformedThisFrame() || InputManager.Instance.IsUsingMouse || InventoryDisplayManager.IsAnyInventoryDisplayed || isTurnInProgress)
            {
                if (isSelectingAttacks)
                {
                    StopNavigatingSelectedCardAttacks();
                }
            }

            // With nothing held there is no displaced card, which also keeps the second pass of
            // TryToFixIncorrectPlacement idle.
            if (!DragDropManager.Instance.IsCardHeld)
            {
                hoveredCardToReplace = null;
            }

            TryToFixIncorrectPlacement();
        }


        #region Initialization

        /// <summary>
        /// Deactivates every slot the player holder has, with the matching enemy slot, and then
        /// reactivates only MaxNumberOfSlots per side. With 3 slots, i = 0..2 gives player slots
        /// 0..2 and i = 3..5 gives enemy slots 0..2 through i % 3.
        /// </summary>
        private void InitializeCardDroppersSlots()
        {
            for (int i = 0; i < playerCardPositionsHolder.transform.childCount; i++)
            {
                playerCardPositionsHolder.transform.GetChild(i).gameObject.SetActive(false);
                enemyCardPositionsHolder.transform.GetChild(i).gameObject.SetActive(false);
            }

            for (int i = 0; i < MaxNumberOfSlots * 2; i++)
            {
                int slotId = i % MaxNumberOfSlots;
                bool playerSide = i < MaxNumberOfSlots;

                Transform cardSlotTransform = GetCardSlotTransform(slotId, playerSide);
                cardSlotTransform.gameObject.SetActive(true);

                // slotId and playerSide are declared inside the loop, so each closure keeps its
                // own pair and every dropper reports its own slot to OnDropCard; enemy slots are
                // wired too.
                cardSlotTransform.GetComponentInChildren<CardDropper>().onCardDropped += () => { OnDropCard(slotId, playerSide); };
            }
        }

        private void StartNavigationUpdateRoutine()
        {
            StartCoroutine(UpdateNavigationRoutine());
        }

        /// <summary>
        /// Waits in real time, so the refresh keeps its 0.1 s rate when timeScale changes; it loops
        /// until OnDisable stops all coroutines.
        /// </summary>
        private IEnumerator UpdateNavigationRoutine()
        {
            while (true)
            {
                InternalUpdateNavigation();

                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        /// <summary>
        /// Recomputes the mode and runs the change hook, then disables navigation on every slot and
        /// card button and re-enables only the set the mode allows. Also called directly when a
        /// hold starts, so navigation doesn't wait for the next tick.
        /// </summary>
        private void InternalUpdateNavigation()
        {
            void SetPlayerSlotsNavigationMode(bool enable)
            {
                for (int i = 0; i < MaxNumberOfSlots; i++)
                {
                    // A slot's focusable button is looked up under the slot's first child.
                    var button = GetCardSlotTransform(i, true).transform.GetChild(0).GetComponentInChildren<Button>();
                    var mode = enable ? Navigation.Mode.Automatic : Navigation.Mode.None;
                    SetButtonNavigationMode(button, mode);
                }
            }

            void SetCardsNavigationMode(bool enableNavigation, List<SpawnedCard> cards)
            {
                var mode = enableNavigation ? Navigation.Mode.Automatic : Navigation.Mode.None;
                foreach (var card in cards)
                {
                    SetButtonNavigationMode(card.creatureCardDisplayer.GetComponentInChildren<Button>(), mode);
                }
            }

            void SetButtonNavigationMode(Button button, Navigation.Mode navigationMode)
            {
                // Navigation is a struct, so it is copied, changed and assigned back; changing
                // button.navigation.mode in place would not compile.
                Navigation navigation = button.navigation;
                navigation.mode = navigationMode;
                button.navigation = navigation;
            }

            try
            {
                var newDisplayMode = GetDisplayMode();
                var oldDisplayMode = currentDisplayMode;
                // The field is updated before the hook so OnChangeDisplayMode sees the old mode as
                // its argument and the new one in currentDisplayMode.
                currentDisplayMode = newDisplayMode;
                if (newDisplayMode != oldDisplayMode)
                {
                    OnChangeDisplayMode(oldDisplayMode);
                }

                // Everything is turned off first, so only the sets enabled by the switch stay
                // navigable; InventoryNoItem, OtherMenu and OtherAnimation leave them all off.
                SetPlayerSlotsNavigationMode(false);
                SetCardsNavigationMode(false, SpawnedPlayerCards);
                SetCardsNavigationMode(false, SpawnedEnemyCards);
                SetCardsNavigationMode(false, spawnedHandCards);

                switch (newDisplayMode)
                {
                    case DisplayMode.Normal:
                        SetCardsNavigationMode(true, SpawnedPlayerCards);
                        SetCardsNavigationMode(true, SpawnedEnemyCards);
                        SetCardsNavigationMode(true, spawnedHandCards);
                        break;
                    // With an item chosen, any board creature on either side can be targeted, but
                    // hand cards cannot.
                    case DisplayMode.InventoryItemSelected:
                        SetCardsNavigationMode(true, SpawnedPlayerCards);
                        SetCardsNavigationMode(true, SpawnedEnemyCards);
                        break;
                    // The whistle retreats only the player's own creatures, so only those are
                    // reachable.
                    case DisplayMode.Whistle:
                        SetCardsNavigationMode(true, SpawnedPlayerCards);
                        break;
                    // Only the player slots are reachable while a card is held, and the held
                    // card's own button is excluded so focus can't land on the card being moved.
                    case DisplayMode.MoveCard:
                        SetPlayerSlotsNavigationMode(true);
                        SetButtonNavigationMode(DragDropManager.Instance.CurrentHeldCardDragger.Button, Navigation.Mode.None);
                        break;
                    // Runs on every 0.1 s tick in this mode, each time clearing selection and
                    // starting the hide slide again toward the same target.
                    case DisplayMode.TurnProgress:
                        InputManager.DeselectCurrentGameObject();
                        ToggleHandCanvasShow(false);
                        break;
                    case DisplayMode.WaitingForOtherPlayer:
                        InputManager.DeselectCurrentGameObject();
                        ToggleHandCanvasShow(false);
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in InternalUpdateNavigation {e} {e.StackTrace} {e.InnerException}");
            }
        }

        /// <summary>
        /// Showing eases back to the stored position in 0.5 s with overshoot; hiding eases to that
        /// position plus the vertical displacement in 0.4 s.
        /// </summary>
        private void ToggleHandCanvasShow(bool enable)
        {
            handCanvas.DOKill();

            if (enable)
            {
                handCanvas.transform.DOLocalMove(handCanvasInitialLocalPosition, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                handCanvas.transform.DOLocalMove(handCanvasInitialLocalPosition + new Vector3(0, hideHandMoveAwayDisplacement), 0.4f).SetEase(Ease.OutQuad);
            }
        }

        /// <summary>
        /// Undoes side effects of the mode being left. Moving between the two inventory modes keeps
        /// the inventories open; any other target closes both.
        /// </summary>
        private void OnChangeDisplayMode(DisplayMode oldDisplayMode)
        {
            // Turns the whistle off when leaving Whistle, which is how opening an inventory while
            // the whistle is on cancels the whistle.
            if (oldDisplayMode == DisplayMode.Whistle)
            {
                RetreatWhistleManager.Instance.SetWhistle(false);
            }

            if (oldDisplayMode == DisplayMode.InventoryNoItem || oldDisplayMode == DisplayMode.InventoryItemSelected)
            {
                if (currentDisplayMode != DisplayMode.InventoryNoItem && currentDisplayMode != DisplayMode.InventoryItemSelected)
                {
                    InventoryDisplayManager.MainInstance.HideInventory();
                    InventoryDisplayManager.EnemyInstance.HideInventory();
                }
            }

            // The hand slides back when a turn ends into a mode that doesn't hide it.
            if (oldDisplayMode == DisplayMode.TurnProgress || oldDisplayMode == DisplayMode.TurnProgress)
            {
                if (currentDisplayMode != DisplayMode.TurnProgress && currentDisplayMode != DisplayMode.WaitingForOtherPlayer)
                {
                    ToggleHandCanvasShow(true);
                }
            }
        }

        /// <summary>
        /// Priority order: running turn, any open menu or dialog, waiting for the other player,
        /// camera card focus, held card, then whistle and inventory, and finally Normal.
        /// </summary>
        private DisplayMode GetDisplayMode()
        {
            if (isTurnInProgress)
            {
                return DisplayMode.TurnProgress;
            }

            if (isSelectingAttacks
                || cardSelectionMenu.IsMenuOpen
                || TamedCreatureDisplay.Instance.IsMenuOpen
                || VictoryPanelDisplay.Instance.IsMenuOpen
                || DefeatPanelDisplay.Instance.IsMenuOpen
                || EndTurnButtonManager.Instance.IsWaitingForPlayerAnswer
                || WindowManager.IsWindowOpen
                || DialogueBoxManager.Instance.IsDialogueBoxShown
                || EndOfRunPanelDisplay.Instance.IsMenuOpen
                || RightClickPanel.Instance.IsMenuOpen
                || PauseMenuManager.instance?.IsPaused == true)
            {
                return DisplayMode.OtherMenu;
            }

            if (isWaitingForOtherPlayer)
            {
                return DisplayMode.WaitingForOtherPlayer;
            }

            if (DynamicCamera.Instance.IsCardFocused)
            {
                return DisplayMode.OtherAnimation;
            }

            if (isCardHeld)
            {
                return DisplayMode.MoveCard;
            }

            bool isWhistleEnabled = RetreatWhistleManager.Instance.IsWhistleEnabled;
            bool isInventoryDisplayed = InventoryDisplayManager.IsAnyInventoryDisplayed;
            // Item selection is read from whichever inventory is shown, main first; with neither
            // shown the enemy inventory's flag is read.
            var isAnyCreatureItemSelected = InventoryDisplayManager.MainInstance.IsInventoryDisplayed ? InventoryDisplayManager.MainInstance.IsItemSelected : InventoryDisplayManager.EnemyInstance.IsItemSelected;
            // When whistle and inventory are both on, the newer one wins and the hook turns the
            // other off. In Whistle mode, opening an inventory yields an inventory mode, so the
            // whistle is switched off; in an inventory mode, enabling the whistle yields Whistle,
            // so the inventories are hidden.
            if (isWhistleEnabled && isInventoryDisplayed)
            {
                if (currentDisplayMode == DisplayMode.Whistle)
                {
                    if (!isAnyCreatureItemSelected) return DisplayMode.InventoryNoItem;
                    return DisplayMode.InventoryItemSelected;
                }

                return DisplayMode.Whistle;
            }

            if (isWhistleEnabled)
            {
                return DisplayMode.Whistle;
            }

            if (isInventoryDisplayed)
            {
                if (!isAnyCreatureItemSelected) return DisplayMode.InventoryNoItem;
                return DisplayMode.InventoryItemSelected;
            }

            return DisplayMode.Normal;
        }

        #endregion

        #region Card Placement

        /// <summary>
        /// Refuses, with only an error log, a creature that is already on the board or a slot
        /// already committed on that side. The card is listed at once, while its pop-in starts 0.01
        /// s later.
        /// </summary>
        public void SpawnToBoard(CreatureInstance creature, int position, bool isCreatureOnPlayerSide)
        {
            GameObject parent = isCreatureOnPlayerSide ? playerCardPositionsHolder : enemyCardPositionsHolder;

            Transform cardSlot = GetCardSlotTransform(position, isCreatureOnPlayerSide);

            if (spawnedBoardCards.Any(x => x.creature == creature))
            {
                Debug.LogError("Creature already spawned");
                return;
            }

            if (spawnedBoardCards.Any(x => x.position == position && x.playerSide == isCreatureOnPlayerSide))
            {
                Debug.LogError("Position already taken (display)");
                return;
            }

            // Item2 of the factory's result is the displayer; the card is created under the target
            // slot.
            var instantiatedCard = CardFactory.Instance.InstantiateCreatureCard(creature, cardSlot, this);
            if (!isCreatureOnPlayerSide)
            {
                // Enemy cards can't be dragged by the player.
                instantiatedCard.Item2.CardDragger.allowDrag = false;
            }

            SpawnedCard newSpawnedCard = new SpawnedCard(creature, instantiatedCard.Item2, position, isCreatureOnPlayerSide);
            InitializeBoardSpawnedCard(newSpawnedCard, position, isCreatureOnPlayerSide);
            DOVirtual.DelayedCall(.01f, () => { newSpawnedCard.creatureCardDisplayer.CardAnimator.PopInCard(0.85f); });

            spawnedBoardCards.Add(newSpawnedCard);
        }

        /// <summary>
        /// Commits the new slot in the record at once; reparenting waits 0.01 s on a timer that
        /// ignores timeScale. SetParent keeps the world position, so the reset tween slides the
        /// card from its old place into the new slot, with the overshoot animation used for enemy
        /// cards only.
        /// </summary>
        public void MoveCardInBoard(CreatureInstance creature, int newPosition)
        {
            SpawnedCard spawnedCard = GetSpawnedCard(creature);
            bool isCreatureOnPlayerSide = spawnedCard.playerSide;
            spawnedCard.position = newPosition;
            spawnedCard.temporaryPosition = newPosition;

            DOVirtual.DelayedCall(.01f, () =>
            {
                spawnedCard.creatureCardDisplayer.transform.parent.SetParent(GetCardSlotTransform(newPosition, isCreatureOnPlayerSide));
                ResetCreatureDisplayPosition(creature, !isCreatureOnPlayerSide);
            }, true);
        }

        /// <summary>
        /// Same bookkeeping as MoveCardInBoard, but the card root is placed directly with no slide;
        /// if the creature has cached attacks, a random one is scrolled into view.
        /// </summary>
        public void TeleportCardInBoard(CreatureInstance creature, int newPosition)
        {
            SpawnedCard spawnedCard = GetSpawnedCard(creature);
            bool isCreatureOnPlayerSide = spawnedCard.playerSide;
            spawnedCard.position = newPosition;
            spawnedCard.temporaryPosition = newPosition;

            DOVirtual.DelayedCall(.01f, () =>
            {
                spawnedCard.creatureCardDisplayer.transform.parent.SetParent(GetCardSlotTransform(newPosition, isCreatureOnPlayerSide));
                spawnedCard.creatureCardDisplayer.transform.parent.localScale = Vector3.one;
                spawnedCard.creatureCardDisplayer.transform.parent.localPosition = Vector3.one;

                if (creature.CachedAttackInstances.Count > 0)
                {
                    ScrollTowardsMoveIfNotVisible(creature, creature.CachedAttackInstances.GetRandomElement(), true);
                }
            }, true);
        }

        /// <summary>
        /// Handlers close over this record, so they keep reaching it after its slot changes. Also
        /// used for hand-to-board moves and displayer replacement, where it re-seats the card under
        /// the slot given by position and playerSide.
        /// </summary>
        private void InitializeBoardSpawnedCard(SpawnedCard spawnedCard, int position, bool isCreatureOnPlayerSide)
        {
            spawnedCard.position = position;
            spawnedCard.temporaryPosition = position;
            spawnedCard.playerSide = isCreatureOnPlayerSide;

            var creatureCardDisplayer = spawnedCard.creatureCardDisplayer;
            creatureCardDisplayer.CardPressedHandler.onCardPressed += () => { OnCardClicked(spawnedCard); };
            creatureCardDisplayer.ButtonSelectedHandler.onCardSelected += () => { OnCardSelected(spawnedCard); };
            creatureCardDisplayer.ButtonSelectedHandler.onCardUnselected += () => { OnCardUnselected(spawnedCard); };
            creatureCardDisplayer.ButtonSelectedHandler.onCardOtherDrop += () => { OnCardClicked(spawnedCard); };
            creatureCardDisplayer.ButtonSelectedHandler.onCardRightClick += () => { RightClickPanel.Instance.ShowRightClickPanel(creatureCardDisplayer); };
            
            // Board cards stay level, unlike hand cards, which may rise on hover.
            spawnedCard.creatureCardDisplayer.CardAnimator.disableVerticalMovement = true;
            // The hierarchy is slot, then card root (the displayer's parent), then displayer; the
            // root is what moves between slots.
            spawnedCard.creatureCardDisplayer.transform.parent.SetParent(GetCardSlotTransform(position, isCreatureOnPlayerSide));
            spawnedCard.creatureCardDisplayer.transform.parent.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Adds a hand card in the next free hand slot, cloning the template slot when every
        /// existing slot is taken. Hand cards get no click handler, so item use and the whistle
        /// only work on board cards.
        /// </summary>
        public void SpawnCardToHand(CreatureInstance creature)
        {
            if (spawnedHandCards.Any(x => x.creature == creature))
            {
                Debug.LogError("Creature already spawned");
                return;
            }

            // childCount - 1 is the number of real hand slots. With the template plus 2 slots and
            // 2 cards, 2 <= 2, so a clone goes in at index 3 and the new card goes into it.
            if (handPositionsHolder.transform.childCount - 1 <= spawnedHandCards.Count) // There is one base child in hand prefab
            {
                var handCardPosition = Instantiate(handPositionsHolder.transform.GetChild(0).gameObject, handPositionsHolder.transform);
                // The clone goes right after the last used slot and is activated, because the
                // template it copies may be inactive.
                handCardPosition.transform.SetSiblingIndex(spawnedHandCards.Count + 1);
                handCardPosition.SetActive(true);
            }

            var instantiatedCard = CardFactory.Instance.InstantiateCreatureCard(creature, handPositionsHolder.transform.GetChild(spawnedHandCards.Count + 1), this);
            var spawnedCard = new SpawnedCard(creature, instantiatedCard.Item2, -1, true);

            instantiatedCard.Item2.CardAnimator.disableVerticalMovement = false; // Allow hand cards to move up and down

            instantiatedCard.Item2.ButtonSelectedHandler.onCardSelected += () => { OnCardSelected(spawnedCard); };
            instantiatedCard.Item2.ButtonSelectedHandler.onCardUnselected += () => { OnCardUnselected(spawnedCard); };
            instantiatedCard.Item2.ButtonSelectedHandler.onCardRightClick += () => { RightClickPanel.Instance.ShowRightClickPanel(instantiatedCard.Item2); };
            spawnedHandCards.Add(spawnedCard);
        }

        /// <summary>
        /// The creature must already have a spawned card.
        /// </summary>
        public async Task PlayAppearAnimation(CreatureInstance creature)
        {
            await cardApparitionDisplayer.AppearCard(GetSpawnedCard(creature).creatureCardDisplayer, cardDrawApparitionParent);
        }

        /// <summary>
        /// Checks run in order: the card must be in hand, the creature not already on the board,
        /// and the slot free on the committed positions. Any failure only logs.
        /// </summary>
        public void MoveCardFromHandToBoard(CreatureInstance creature, int position, bool isCreatureOnPlayerSide)
        {
            SpawnedCard spawnedCard = spawnedHandCards.FirstOrDefault(x => x.creature == creature);
            if (spawnedCard == null)
            {
                Debug.LogError("Trying to move a card that is not in hand");
                return;
            }

            if (spawnedBoardCards.Any(x => x.creature == creature))
            {
                Debug.LogError("Creature already spawned");
                return;
            }

            if (spawnedBoardCards.Any(x => x.position == position && x.playerSide == isCreatureOnPlayerSide))
            {
                Debug.LogError("Position already taken");
                return;
            }

            // The record moves between lists before re-initialisation, which sets position away
            // from -1 so IsHandCard becomes false.
            spawnedHandCards.Remove(spawnedCard);
            spawnedBoardCards.Add(spawnedCard);

            // The hand slot holding the card root is captured before reparenting, so the now-empty
            // slot can be destroyed after the card leaves it.
            Transform originParent = spawnedCard.creatureCardDisplayer.transform.parent.parent;

            InitializeBoardSpawnedCard(spawnedCard, position, isCreatureOnPlayerSide);

            Destroy(originParent.gameObject);
            ResetCreatureDisplayPosition(creature);
        }

        /// <summary>
        /// Slides the card root back to its slot centre in 0.15 s, or in 0.5 s with a strong
        /// overshoot when fancyAnimation is set; the scale is reset immediately. An unknown
        /// creature is ignored.
        /// </summary>
        public void ResetCreatureDisplayPosition(CreatureInstance creature, bool fancyAnimation = false)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null) return;

            // Killing the previous reset stops two slides from fighting over the same transform.
            spawnedCard.resetSlotPositionTween?.Kill();
            float duration = 0.15f;

            if (!fancyAnimation)
                spawnedCard.resetSlotPositionTween = spawnedCard.creatureCardDisplayer.transform.parent.DOLocalMove(Vector3.zero, duration).SetEase(Ease.InSine);
            else
                spawnedCard.resetSlotPositionTween = spawnedCard.creatureCardDisplayer.transform.parent.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.InOutBack, 1.9f);

            spawnedCard.creatureCardDisplayer.transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// Looks for the old displayer among enemy, player and hand cards, swaps in the new one,
        /// and re-runs the board set-up so the new displayer gets handlers and sits in the record's
        /// slot.
        /// </summary>
        void ICardHolder.ReplaceCard(AbstractCardDisplayer oldCard, AbstractCardDisplayer newCard)
        {
            SpawnedCard spawnedCard = SpawnedEnemyCards.Concat(SpawnedPlayerCards).Concat(spawnedHandCards)
                .FirstOrDefault(x => x.creatureCardDisplayer == oldCard);
            if (spawnedCard == null)
            {
                Debug.LogError("Can't replace card: Old card not found");
                return;
            }

            spawnedCard.creatureCardDisplayer = (CreatureCardDisplayer)newCard;
            InitializeBoardSpawnedCard(spawnedCard, spawnedCard.position, spawnedCard.playerSide);
        }

        /// <summary>
        /// slotId must be a valid child index of the chosen holder; a missing holder gives null.
        /// </summary>
        private Transform GetCardSlotTransform(int slotId, bool playerSide)
        {
            var holder = playerSide ? playerCardPositionsHolder : enemyCardPositionsHolder;
            if (holder == null)
                return null;

            return holder.transform.GetChild(slotId);
        }
        
        public RectTransform GetCardSlotRectTransform(int slotId, bool playerSide)
        {
            return GetCardSlotTransform(slotId, playerSide) as RectTransform;
        }

        /// <summary>
        /// Matches committed positions only, so a card previewed elsewhere is still found at its
        /// original slot.
        /// </summary>
        private SpawnedCard GetSpawnedBoardCardAtPosition(int position, bool isPlayerSide)
        {
            return spawnedBoardCards.FirstOrDefault(x => x.position == position && x.playerSide == isPlayerSide);
        }

        /// <summary>
        /// Board cards are searched before hand cards, and the first match wins.
        /// </summary>
        private SpawnedCard GetSpawnedCard(CreatureInstance creature)
        {
            return spawnedBoardCards.Concat(spawnedHandCards).FirstOrDefault(x => x.creature == creature);
        }

        public CardAnimator GetCardAnimator(CreatureInstance creature)
        {
            return GetSpawnedCard(creature)?.creatureCardDisplayer?.CardAnimator;
        }

        public CardShaderManager GetCardShaderManager(CreatureInstance creature)
        {
            return GetSpawnedCard(creature)?.creatureCardDisplayer?.CardShaderManager;
        }

        public CreatureCardDisplayer GetCardDisplayer(CreatureInstance creature)
        {
            return GetSpawnedCard(creature)?.creatureCardDisplayer;
        }

        /// <returns>The card slot is the parent of the card > parent</returns>
        public RectTransform GetCardRectTransform(CreatureInstance creature)
        {
            // The card root is what slot moves and reset tweens act on.
            return GetSpawnedCard(creature)?.creatureCardDisplayer?.transform.parent as RectTransform;
        }

        /// <summary>
        /// Feedback when the whistle can't retreat a creature: error sound and a horizontal shake.
        /// </summary>
        public void PlayRetreatBlockedAnimation(CreatureInstance creature)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
            GetCardAnimator(creature).ShakeCardHorizontally();
        }

        /// <summary>
        /// Rebinds an existing view to another creature without touching its displayer or position;
        /// lookups by newCreature then find it and lookups by oldCreature no longer do.
        /// </summary>
        public void ReplaceSpawnedCreatureInstance(CreatureInstance oldCreature, CreatureInstance newCreature)
        {
            SpawnedCard spawnedCard = GetSpawnedCard(oldCreature);
            if (spawnedCard == null)
            {
                Debug.LogError("Old creature not found");
                return;
            }

            spawnedCard.creature = newCreature;
        }

        /// <summary>
        /// Only droppers placed directly under a player slot count, giving that slot's index; null
        /// or enemy droppers give -1, which no board card has as its position.
        /// </summary>
        private int GetCardDropperPosition(CardDropper cardDropper)
        {
            if (cardDropper == null || cardDropper.transform.parent.parent != playerCardPositionsHolder.transform)
                return -1;

            return cardDropper.transform.parent.GetSiblingIndex();
        }

        /// <summary>
        /// A slot counts as free when no card is committed there or its card is being held. Ties
        /// keep the lower index because the comparison is strict: with reference 1 and free slots 0
        /// and 2, both at distance 1, slot 0 is returned. -1 means the side is full.
        /// </summary>
        private int GetClosestEmptySlotId(int referenceSlotId)
        {
            List<int> freePositions = new List<int>();
            for (int i = 0; i < MaxNumberOfSlots; i++)
            {
                SpawnedCard spawnedCard = GetSpawnedBoardCardAtPosition(i, true);

                if (spawnedCard == null || spawnedCard.temporaryPosition == -1)
                    freePositions.Add(i);
            }

            if (freePositions.Count == 0)
                return -1;

            int closestEmptySlot = freePositions[0];
            foreach (int freeSlotId in freePositions)
            {
                if (Mathf.Abs(referenceSlotId - freeSlotId) < Mathf.Abs(referenceSlotId - closestEmptySlot))
                    closestEmptySlot = freeSlotId;
            }

            return closestEmptySlot;
        }

        // Gives failsafe for the max movement
        private bool MoveCardTemporaryPosition(int slotId, int moveDirection)
        {
            if (slotId == 0 && moveDirection < 0)
                return false;
            if (slotId == MaxNumberOfSlots - 1 && moveDirection > 0)
                return false;

            // Pushes recursively: the card ahead moves first, and this card moves only if that
            // succeeds. With three slots, A at 0, B at 1 and slot 2 empty, pushing 0 to the right
            // moves B to 2 and then A to 1, leaving slot 0 for the held card.
            var nextCardPosition = slotId + moveDirection;
            var nextCard = GetSpawnedBoardCardAtPosition(nextCardPosition, true);

            // When we move to the next slot, another card may still be moving towards it
            bool CheckForCardInterference()
            {
                return spawnedBoardCards.Any(x => x.temporaryPosition == nextCardPosition && x.position != x.temporaryPosition);
            }

            // An empty or held next slot ends the chain; otherwise the card there must itself be
            // pushed on. No card moves if any step hits an edge or interference.
            if (nextCard == null || nextCard.temporaryPosition == -1 || MoveCardTemporaryPosition(nextCardPosition, moveDirection))
            {
                if (!CheckForCardInterference())
                {
                    ForceMoveCardTemporaryPosition(slotId, nextCardPosition);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The card is found by committed slot on the player side, so it must exist there. Held
        /// cards are left alone; others slide only along x to the target slot's world x, with
        /// height unchanged.
        /// </summary>
        private void ForceMoveCardTemporaryPosition(int slotId, int temporaryPosition)
        {
            var card = GetSpawnedBoardCardAtPosition(slotId, true);
            if (card.temporaryPosition == -1)
                return;

            card.temporaryPosition = temporaryPosition;
            var parentTransform = GetCardSlotTransform(card.temporaryPosition, true);
            card.moveTween?.Kill();
            card.moveTween = card.creatureCardDisplayer.transform.parent.DOMoveX(parentTransform.position.x, moveTweenSpeed);
        }

        /// <summary>
        /// t is the held card root. A hold that matches no tracked card returns at once.
        /// </summary>
        private void OnStartHoldingCard(RectTransform t)
        {
            SpawnedCard heldCard = spawnedBoardCards.Concat(spawnedHandCards).FirstOrDefault(x => x.creatureCardDisplayer.transform.parent == t);
            if (heldCard == null) return; // Card to hold is the one being flipped

            // isCardHeld is already true here, so this immediate refresh switches to MoveCard
            // navigation.
            InternalUpdateNavigation();

            DOVirtual.DelayedCall(.01f, () => { heldCard.creatureCardDisplayer.CardAnimator.Zoom(); });

            if (!heldCard.IsHandCard)
            {
                // With temporaryPosition at -1, its slot counts as free for neighbour pushes and
                // for dropping back into it.
                heldCard.temporaryPosition = -1; // Untake own position
                return;
            }

            if (heldCard.IsHandCard && !InputManager.Instance.IsUsingMouse)
            {
                // Navigation to the closest empty slot
                InternalUpdateNavigation();
                // Reference slot 0 makes this the lowest-index free slot: with slot 0 taken and 1
                // and 2 free, slot 1 is focused.
                int chosenSlotId = GetClosestEmptySlotId(0);
                if (chosenSlotId != -1)
                {
                    InputManager.SelectGameObject(GetCardSlotTransform(chosenSlotId, true).GetComponentInChildren<Button>().gameObject);
                    Debug.Log($"Selecting empty slot {chosenSlotId}");
                }
            }
        }

        /// <summary>
        /// Only board cards need restoring; if the hold ended with no new slot assigned, the card
        /// takes back its committed slot.
        /// </summary>
        private void OnStopHoldingCard(RectTransform t)
        {
            SpawnedCard heldCard = spawnedBoardCards.FirstOrDefault(x => x.creatureCardDisplayer.transform.parent == t);
            if (heldCard == null)
                return;

            if (heldCard.temporaryPosition == -1)
                heldCard.temporaryPosition = heldCard.position;

            heldCard.creatureCardDisplayer.CardAnimator.Dezoom();
        }

        /// <summary>
        /// Reacts only to a player slot holding a card other than the dragged one, and pushes that
        /// card toward the nearest free slot. Hovering slot 2 with slot 0 free gives direction -1,
        /// so the card moves to 1 and any card at 1 to 0.
        /// </summary>
        private void OnDragHover(CardDropper hoveredElement)
        {
            int position = GetCardDropperPosition(hoveredElement);

            SpawnedCard spawnedCard = GetSpawnedBoardCardAtPosition(position, true);
            if (spawnedCard == null || spawnedCard.creature == DragDropManager.Instance.GetHeldCreature())
            {
                return;
            }

            hoveredCardToReplace = spawnedCard;

            int emptySlotPosition = GetClosestEmptySlotId(position);
            if (emptySlotPosition == -1)
                return;

            int moveDirection = emptySlotPosition - position > 0 ? 1 : -1;

            if (spawnedCard.debugCantBeMoved)
                return;

            MoveCardTemporaryPosition(position, moveDirection);
        }

        /// <summary>
        /// Reacts only when leaving the slot of the card recorded as displaced, and then undoes
        /// every preview.
        /// </summary>
        private void OnStopHover(CardDropper hoveredElement)
        {
            int position = GetCardDropperPosition(hoveredElement);

            SpawnedCard spawnedCard = GetSpawnedBoardCardAtPosition(position, true);
            if (spawnedCard == null || spawnedCard != hoveredCardToReplace)
            {
                return;
            }

            if (WindowManager.IsWindowOpen) // To fix an issue where pressing space would just move them back
                return;

            ForceCardsToMoveBackToTheirOriginalPositions();
            hoveredCardToReplace = null;
        }

        /// <summary>
        /// Each card shown away from its committed slot, except a held one, slides back to that
        /// slot's x and has its temporary position reset.
        /// </summary>
        private void ForceCardsToMoveBackToTheirOriginalPositions()
        {
            foreach (var spawnedCard in spawnedBoardCards)
            {
                if (spawnedCard.position != spawnedCard.temporaryPosition && spawnedCard.temporaryPosition != -1)
                {
                    var parentTransform = GetCardSlotTransform(spawnedCard.position, true);
                    spawnedCard.moveTween?.Kill();
                    spawnedCard.moveTween = spawnedCard.creatureCardDisplayer.transform.parent.DOMoveX(parentTransform.position.x, moveTweenSpeed);
                    spawnedCard.temporaryPosition = spawnedCard.position;
                }
            }
        }

        private void RefreshCardWorldPositionWithoutAnimation()
        {
            foreach (var spawnedCard in spawnedBoardCards)
            {
                if (!spawnedCard.IsHandCard && spawnedCard.playerSide)
                {
                    var parentTransform = GetCardSlotTransform(spawnedCard.position, true);
                    spawnedCard.moveTween?.Kill();
                    spawnedCard.creatureCardDisplayer.transform.parent.position = parentTransform.position;
                    Debug.Log($"FORCE {spawnedCard.creature.CreatureName} to {spawnedCard.position}");
                }
            }
        }

        /// <summary>
        /// Event handler, so async void. It rejects the drop while the battle is busy, then checks
        /// occupation by temporary positions: a slot vacated by a preview or by the held card
        /// itself counts as free.
        /// </summary>
        private async void OnDropCard(int slotId, bool playerSide)
        {
            if (!IsAllowedToTakeAction())
            {
                Debug.LogWarning("Can't place card right now, previous card effects are not done");
                return;
            }

            if (spawnedBoardCards.Any(x => x.temporaryPosition == slotId && x.playerSide == playerSide))
            {
                Debug.LogError($"Can't place in {slotId}, position already taken!");
                // An occupied target cancels the hold and slides the card committed to that slot
                // back into place.
                DragDropManager.Instance.CancelHold();

                SpawnedCard spawnedCard = GetSpawnedBoardCardAtPosition(slotId, playerSide);
                ResetCreatureDisplayPosition(spawnedCard.creature);
                return;
            }

            RectTransform heldCard = DragDropManager.Instance.CurrentHeldCard;
            // Null when the held card comes from the board, which skips the sonar check and the
            // placement request.
            SpawnedCard handCard = spawnedHandCards.FirstOrDefault(x => x.creatureCardDisplayer.transform.parent == heldCard);
            try
            {
                if (await IsAbortingBecauseOfEnemySonar(handCard, slotId))
                {
                    DragDropManager.Instance.CancelHold();
                    hoveredCardToReplace = null;
                    ForceCardsToMoveBackToTheirOriginalPositions();
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while checking for sonar talent {e}");
            }

            // Every previewed card becomes a move request, collected before any request is sent. A
            // hand card dropped on slot 0 holding A, with B at 1 and slot 2 empty, gives A to 1
            // and B to 2; a held board card (temporary -1) is sent to the drop slot.
            Dictionary<SpawnedCard, int> desiredBoardState = new Dictionary<SpawnedCard, int>();
            foreach (SpawnedCard spawnedBoardCard in spawnedBoardCards)
            {
                if (spawnedBoardCard.temporaryPosition != spawnedBoardCard.position)
                {
                    int newPosition = spawnedBoardCard.temporaryPosition;
                    if (newPosition == -1) // Is also dropping
                    {
                        newPosition = slotId;
                    }

                    desiredBoardState.Add(spawnedBoardCard, newPosition);
                }
            }

            // Moves are requested before the hand card's placement, so that request order vacates
            // the target slot first.
            foreach (var pair in desiredBoardState)
            {
                decisionManager.RequestCardMove(pair.Key.creature, pair.Value);
            }

            DragDropManager.Instance.DropCurrentCard();

            if (handCard != null)
            {
                decisionManager.RequestCardPlacement(handCard.creature, slotId);
            }

            // Card fancy drop animation
            var cardAnimator = heldCard.GetComponentInChildren<CardAnimator>();
            DOVirtual.DelayedCall(.01f, () => { cardAnimator.PopInCard(0.85f); });
        }

        /// <summary>
        /// Only applies to a hand card with an on-placement talent: it looks at the opposing board
        /// card on the same slot index and, if that card has the sonar talent, asks a yes/no
        /// question. Answering no returns true, which aborts the drop.
        /// </summary>
        private async Task<bool> IsAbortingBecauseOfEnemySonar(SpawnedCard handCard, int slotPosition)
        {
            if (handCard != null && handCard.creature.TalentInstances.Any(x => x.IsAWhenPlacedTalent))
            {
                var enemyCardAtPosition = spawnedBoardCards
                    .Where(x => !x.IsHandCard && x.playerSide == !handCard.playerSide && x.position == slotPosition)
                    .FirstOrDefault();

                if (enemyCardAtPosition == null) return false;

                var enemyCreature = enemyCardAtPosition.creature;
                if (enemyCreature == null) return false;

                if (!enemyCreature.TalentInstances.Any(x => x.TalentData == ConstantsManager.BattleConfig.sonarTalent)) return false;

                var response = await WindowManager.DisplayYesNoWarning(ConstantsManager.BattleConfig.sonarAlertContent, ConstantsManager.BattleConfig.sonarAlertTitle);
                return !response;
            }

            return false;
        }

        /// <summary>
        /// First pass: when two cards on one side share a temporary slot, one of them that is still
        /// in transit is sent back to its own slot. With A committed at 1 and previewed to 2 while
        /// C sits at 2, A slides back to 1.
        /// </summary>
        private void TryToFixIncorrectPlacement()
        {
            foreach (var boardCard in spawnedBoardCards)
            {
                if (boardCard.temporaryPosition != -1)
                {
                    List<SpawnedCard> sameSideCreatures = spawnedBoardCards.Where(x => x.playerSide == boardCard.playerSide).ToList();
                    if (sameSideCreatures.Any(x => x.temporaryPosition == boardCard.temporaryPosition && x != boardCard))
                    {
                        var originalPositionCard = sameSideCreatures.FirstOrDefault(x => x.temporaryPosition == boardCard.temporaryPosition && x.position != x.temporaryPosition);
                        if (originalPositionCard != null)
                        {
                            // We now know this card is blocking, find where it wants to go
                            Debug.Log($"Moving back {originalPositionCard} because its interfering with {boardCard}");
                            ForceMoveCardTemporaryPosition(originalPositionCard.position, originalPositionCard.position);
                        }
                    }
                }
            }

            // handle card at hovered position but not at temporary position
            if (hoveredCardToReplace != null && hoveredCardToReplace.playerSide && hoveredCardToReplace.temporaryPosition == hoveredCardToReplace.position)
            {
                // more of a safety check, theoretically everything should get handled 
                int position = hoveredCardToReplace.position;
                // Repeats the push from OnDragHover when the displaced card has drifted back to
                // its own slot while still hovered.
                int emptySlotPosition = GetClosestEmptySlotId(position);
                if (emptySlotPosition == -1)
                    return;

                int moveDirection = emptySlotPosition - position > 0 ? 1 : -1;
                MoveCardTemporaryPosition(hoveredCardToReplace.position, moveDirection);
            }
        }

        /// <summary>
        /// Blocks player placement while the battle is still placing, retreating or applying an
        /// item.
        /// </summary>
        public bool IsAllowedToTakeAction()
        {
            if (BattleManager.IsPlacingCard)
                return false;
            if (BattleManager.IsRetreatingCard)
                return false;
            if (BattleManager.IsUsingItem)
                return false;

            return true;
        }

        /// <summary>
        /// Click handling for board cards. A selected main-inventory item is used on the clicked
        /// creature, whichever side it is on. With the whistle on, only player cards react: a
        /// retreatable creature is retreated unless it is the last card left, which shakes and
        /// shows a warning, and a creature that can't retreat only shakes.
        /// </summary>
        private void OnCardClicked(SpawnedCard spawnedCard)
        {
            if (InventoryDisplayManager.MainInstance.IsItemSelected)
            {
                // Clicking on card with selected item from inventory to use it on board creature
                decisionManager.RequestUseItem(InventoryDisplayManager.MainInstance.SelectedItemInstance, spawnedCard.creature, true);
                InventoryDisplayManager.MainInstance.OnUsedItem();
            }

            if (RetreatWhistleManager.Instance.IsWhistleEnabled && spawnedCard.playerSide)
            {
                // Clicking on card with whistle
                if (RetreatWhistleManager.Instance.IsCreatureRetreatable(spawnedCard.creature))
                {
                    if (RetreatWhistleManager.Instance.IsOnlyCardLeft(spawnedCard.creature))
                    {
                        PlayRetreatBlockedAnimation(spawnedCard.creature);
                        WindowManager.DisplayOkWarning(RetreatWhistleManager.Instance.CantRetreatOnlyCardMessage);
                        return;
                    }

                    decisionManager.RequestRetreat(spawnedCard.creature, true);
                    RetreatWhistleManager.Instance.OnUsedWhistle();
                }
                else
                {
                    PlayRetreatBlockedAnimation(spawnedCard.creature);
                }
            }
        }

        /// <summary>
        /// Also forwards the hover to any inventory with a selected item, so it can react to that
        /// creature.
        /// </summary>
        private void OnCardSelected(SpawnedCard spawnedCard)
        {
            highlightedCard = spawnedCard;

            if (InventoryDisplayManager.MainInstance.IsItemSelected)
                InventoryDisplayManager.MainInstance.OnHoveredCreature(spawnedCard.creature);

            if (InventoryDisplayManager.EnemyInstance.IsItemSelected)
                InventoryDisplayManager.EnemyInstance.OnHoveredCreature(spawnedCard.creature);
        }

        /// <summary>
        /// Clears the highlight only when this card is the highlighted one and attack navigation is
        /// off, so moving focus into the attack list keeps the card highlighted.
        /// </summary>
        private void OnCardUnselected(SpawnedCard spawnedCard)
        {
            if (highlightedCard == spawnedCard && !isSelectingAttacks)
            {
                highlightedCard = null;

                InventoryDisplayManager.MainInstance.OnHoveredCreature(null);
                InventoryDisplayManager.EnemyInstance.OnHoveredCreature(null);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing for a creature without a card.
        /// </summary>
        public void SetSelectedAttackDisplay(CreatureInstance creature, AttackInstance attack, bool enable)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null)
                return;

            spawnedCard.creatureCardDisplayer.SetGraphicalAttackChoose(attack, enable);
        }

        /// <summary>
        /// Logs an error for a creature without a card, and otherwise lets the displayer scroll its
        /// attack list.
        /// </summary>
        public void ScrollTowardsMoveIfNotVisible(CreatureInstance creature, AttackInstance attack, bool forceScrollEvenIfVisible)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null)
            {
                Debug.LogError($"Trying to scroll towards move for {creature.CreatureName} but it is not spawned");
                return;
            }

            spawnedCard.creatureCardDisplayer.ScrollTowardsMoveIfNotVisible(attack, forceScrollEvenIfVisible);
        }

        #region CARD ATTACKS SELECTION NAVIGATION

        /// <summary>
        /// Needs a highlighted board card that passes CanNavigateCardAttacks; focus then moves to
        /// its first attack.
        /// </summary>
        private void StartNavigatingSelectedCardAttacks()
        {
            if (highlightedCard == null || !CanNavigateCardAttacks(highlightedCard.creatureCardDisplayer))
                return;

            isSelectingAttacks = true;
            highlightedCard.creatureCardDisplayer.SetAttacksSelectionNavigation(true);
            highlightedCard.creatureCardDisplayer.SelectFirstAttack();
        }

        /// <summary>
        /// Allowed only for the highlighted card, only if it is on the board, and only while no
        /// attack navigation is active and no card is held.
        /// </summary>
        public bool CanNavigateCardAttacks(CreatureCardDisplayer creatureCardDisplayer)
        {
            var spawnedCard = spawnedBoardCards.FirstOrDefault(x => x.creatureCardDisplayer == creatureCardDisplayer);
            if (spawnedCard == null || spawnedCard != highlightedCard)
                return false;

            if (highlightedCard == null || isSelectingAttacks || highlightedCard.IsHandCard || DragDropManager.Instance.IsCardHeld)
                return false;

            return true;
        }

        /// <summary>
        /// Focus goes back to the card's dragger so the card stays selected after leaving its
        /// attacks.
        /// </summary>
        public void StopNavigatingSelectedCardAttacks()
        {
            if (highlightedCard == null || !isSelectingAttacks) return;

            highlightedCard.creatureCardDisplayer.SetAttacksSelectionNavigation(false);
            InputManager.SelectGameObject(highlightedCard.creatureCardDisplayer.CardDragger.gameObject);
            isSelectingAttacks = false;
        }

        #endregion

        /// <summary>
        /// A highlighted card that has since been removed is ignored. Invoking the card's
        /// right-click event runs the handler attached at spawn, which opens the panel for its
        /// displayer.
        /// </summary>
        private void OpenRightClickMenuForHighlightedCard()
        {
            if (highlightedCard == null)
                return;

            if (!spawnedBoardCards.Contains(highlightedCard) && !spawnedHandCards.Contains(highlightedCard))
                return;

            highlightedCard.creatureCardDisplayer.ButtonSelectedHandler.onCardRightClick?.Invoke();
        }

        #region Animations
        /// <summary>
        /// The target slot is on the attacker's opposing side: the card moves toward the creature
        /// there or, if the slot is empty, toward the slot. The attacker must have a spawned card.
        /// </summary>
        public async Task PlayMoveTowardsTargetAnimation(CreatureInstance attacker, int targetSlot)
        {
            var spawnedCard = GetSpawnedCard(attacker);
            var spawnedCardOnTargetSlot = GetSpawnedBoardCardAtPosition(targetSlot, !spawnedCard.playerSide);

            Transform targetTransform = spawnedCardOnTargetSlot == null
                ? GetCardSlotTransform(targetSlot, !spawnedCard.playerSide) // Empty slot (Attacker side and its slot)
                : spawnedCardOnTargetSlot.creatureCardDisplayer.transform; // Existing card

            await GetSpawnedCard(attacker).creatureCardDisplayer.CardAnimator.MoveTowardsTarget(targetTransform);
        }

        public async Task PlayReturnToPositionAnimation(CreatureInstance attacker)
        {
            await GetSpawnedCard(attacker).creatureCardDisplayer.CardAnimator.ReturnToInitialPosition();
        }

        /// <summary>
        /// The damage number, with poison particles for poison damage, appears first. A shake of 6
        /// or more is big, 3 to 5 medium, anything lower small. Enemy cards flinch in the opposite
        /// direction.
        /// </summary>
        public async Task PlayDamageAnimation(CreatureInstance victim, DamageContext damageContext)
        {
            var spawnedCard = GetSpawnedCard(victim);

            bool invertShakeDirection = !spawnedCard.playerSide;
            SpawnDamageIndicator(spawnedCard, damageContext);

            // Camera shake
            if (damageContext.damageValue >= 6)
            {
                CameraShaker.Instance.BigShake();
            }
            else if (damageContext.damageValue >= 3)
            {
                CameraShaker.Instance.MediumShake();
            }
            else
            {
                CameraShaker.Instance.SmallShake();
            }

            await spawnedCard.creatureCardDisplayer.CardAnimator.Flinch(invertShakeDirection);
        }

        /// <summary>
        /// Shows the talent name over the card and the shader's activation effect, then waits 100
        /// ms; a missing displayer only logs.
        /// </summary>
        public async Task PlayTalentNameAnimation(CreatureInstance creature, TalentInstance talent)
        {
            var spawnedCard = GetSpawnedCard(creature);

            // Talent indicator (ex: Castling)
            if (spawnedCard?.creatureCardDisplayer == null)
            {
                Debug.Log($"Can't spawn talent name indicator because Creature card displayer is null");
                return;
            }

            SpawnTalentNameIndicator(spawnedCard, talent);

            // Card shader effect
            spawnedCard.creatureCardDisplayer.CardShaderManager.PlayTalentActivationEffect();

            await UniTask.Delay(100);
        }

        public async Task PlayStatusAttackAnimation(CreatureInstance attacker, AttackInstance attack)
        {
            var spawnedCard = GetSpawnedCard(attacker);
            if (spawnedCard == null)
                return;

            await spawnedCard.creatureCardDisplayer.CardAnimator.PlayStatusAttackAnimation(attack);
        }

        /// <summary>
        /// HideDamageNumber skips the number and the poison particles alike.
        /// </summary>
        private void SpawnDamageIndicator(SpawnedCard damagedCreature, DamageContext damageContext)
        {
            if (damageContext.HideDamageNumber)
                return;

            GameObject indicator = Instantiate(damageIndicatorPrefab,
                damagedCreature.creatureCardDisplayer.transform.parent);

            var tokenInstance = damageContext.damageSource as TokenInstance;
            if (tokenInstance != null && tokenInstance.TokenData == ConstantsManager.BattleConfig.poisonToken)
            {
                var poisonParticles = Instantiate(ConstantsManager.BattleConfig.poisonParticlesPrefab,
                    damagedCreature.creatureCardDisplayer.transform.parent);

                // Poison particles sit 50 local units below the card root's centre.
                poisonParticles.transform.localPosition = new Vector3(0, -50, 0);
            }

            indicator.GetComponentInChildren<DamageNumberDisplayer>().DisplayDamageNumber(damageContext);
        }

        private void SpawnTalentNameIndicator(SpawnedCard creature, TalentInstance talentInstance)
        {
            if (creature?.creatureCardDisplayer == null)
            {
                Debug.Log($"Can't spawn talent name indicator because Creature card displayer is null");
                return;
            }

            GameObject indicator = Instantiate(talentIndicatorPrefab, creature.creatureCardDisplayer.transform.parent);

            var talentName = talentInstance.TalentName;
            // The talent indicator reuses the damage-number component to show plain text.
            indicator.GetComponentInChildren<DamageNumberDisplayer>().DisplayArbitraryText(talentName);
        }

        private void SpawnHealIndicator(SpawnedCard healedCreature, HealContext healContext)
        {
            // Returns silently when the creature has no card or card root.
            if (healedCreature?.creatureCardDisplayer?.transform?.parent == null)
            {
                return;
            }

            GameObject indicator = Instantiate(damageIndicatorPrefab, healedCreature.creatureCardDisplayer.transform.parent);

            indicator.GetComponentInChildren<DamageNumberDisplayer>().DisplayHealNumber(healContext.healValue);
        }

        public async Task PlayHealAnimation(HealContext healContext)
        {
            var spawnedCard = GetSpawnedCard(healContext.target);
            SpawnHealIndicator(spawnedCard, healContext);

            // The 400 ms wait runs even when no indicator could be shown.
            await UniTask.Delay(400);
        }

        /// <summary>
        /// Async void, so callers can't await the death. The card leaves the board list first, so
        /// lookups and drops ignore it while the animation runs; DestroySpawnedCard then finds it
        /// gone and only destroys the root.
        /// </summary>
        public async void KillCreature(CreatureInstance creature)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null)
            {
                Debug.LogError($"Trying to kill {creature.CreatureName} but it is not spawned");
                return;
            }

            spawnedBoardCards.Remove(spawnedCard);

            SoundsManager.PlaySound(SoundsManager.SoundsHolder.creatureDeath);

            await spawnedCard.creatureCardDisplayer.CardAnimator.DeathAnimation();
            DestroySpawnedCard(spawnedCard);
        }

        public void PlayAttackTargetVfx(AttackInstance attack, BattlePosition battlePosition)
        {
            VfxVariables vfxVariables = new VfxVariables();
            PlayVfx(attack.AttackData.TargetVfx, battlePosition, vfxVariables);
        }

        /// <summary>
        /// VFX are parented to the slot, not to the card, so they stay at that slot even if the
        /// card moves or is destroyed.
        /// </summary>
        public void PlayVfx(VfxDataScriptableObject vfxData, BattlePosition battlePosition, VfxVariables vfxVariables)
        {
            Transform targetParent = GetCardSlotTransform(battlePosition.slotId, battlePosition.isPlayer1);

            VfxFactory.SpawnVfx(vfxData, targetParent, vfxVariables);
        }

        /// <summary>
        /// Removes the record from whichever list holds it and destroys the card root; the slot
        /// object itself stays.
        /// </summary>
        private void DestroySpawnedCard(SpawnedCard spawnedCard)
        {
            if (spawnedBoardCards.Contains(spawnedCard))
            {
                spawnedBoardCards.Remove(spawnedCard);
            }

            if (spawnedHandCards.Contains(spawnedCard))
            {
                spawnedHandCards.Remove(spawnedCard);
            }

            if (spawnedCard.creatureCardDisplayer != null)
                Destroy(spawnedCard.creatureCardDisplayer.transform.parent.gameObject);
        }

        /// <summary>
        /// Like KillCreature but with a pop-out, no sound, and only the board list is touched.
        /// </summary>
        public async void HideCreature(CreatureInstance creature)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null)
            {
                Debug.LogError($"Trying to Hide {creature.CreatureName} but it is not spawned");
                return;
            }

            spawnedBoardCards.Remove(spawnedCard);

            await spawnedCard.creatureCardDisplayer.CardAnimator.PopOutCard(Ease.InBack);
            Destroy(spawnedCard.creatureCardDisplayer.transform.parent.gameObject);
        }

        /// <summary>
        /// Dragging is disabled and the record removed before the fly-out, so the card can't be
        /// grabbed mid-animation. Once the card is gone, a positive healAfterRetreat is added to
        /// the creature's health: 2 on a creature at 5 gives 7.
        /// </summary>
        public async Task RetreatCreature(CreatureInstance creature)
        {
            var spawnedCard = GetSpawnedCard(creature);
            if (spawnedCard == null)
                return;

            // Movement is blocked while the creature is retreating
            spawnedCard.creatureCardDisplayer.CardDragger.allowDrag = false;

            spawnedBoardCards.Remove(spawnedCard);

            SoundsManager.PlaySound(SoundsManager.SoundsHolder.useWhistle);
            RectTransform disappearanceParent = spawnedCard.playerSide ? cardDiscardDisappearanceParent : enemyCardDiscardDisappearanceParent;
            await cardApparitionDisplayer.DisappearCard(spawnedCard.creatureCardDisplayer, disappearanceParent);
            Destroy(spawnedCard.creatureCardDisplayer.transform.parent.gameObject);

            if (ConstantsManager.BattleConfig.healAfterRetreat > 0)
            {
                creature.CurrentHealth += ConstantsManager.BattleConfig.healAfterRetreat;
            }
        }

        /// <summary>
        /// Synchronous despite the Task return. It destroys the hand slot and then the card itself;
        /// Unity defers Destroy to the end of the frame, so the slot count drops only then.
        /// </summary>
        public Task DiscardHandCard(CreatureInstance card)
        {
            SpawnedCard spawnedCard = GetSpawnedCard(card);
            if (spawnedCard == null)
            {
                Debug.LogError($"Trying to discard {card.CreatureName} but it is not spawned");
                return Task.CompletedTask;
            }

            Destroy(spawnedCard.creatureCardDisplayer.transform.parent.parent.gameObject); // Card slot
            DestroySpawnedCard(spawnedCard);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shake count rises as the chance falls: above 0.95 gives 1, 0.5 to 0.95 gives 2, 0.25 to
        /// 0.5 gives 3, above 0 up to 0.25 gives 4, and 0 or less falls back to 1. A chance of 0.6
        /// gives 2 shakes and 0.3 gives 3. Each shake plays a sound, then waits a random 500 to
        /// 1000 ms from RandomManager.
        /// </summary>
        public async Task PlayTameAttemptAnimation(CreatureInstance creatureToTame, float tamingChance)
        {
            IsPlayingTameAttemptAnimation = true;

            var spawnedCard = GetSpawnedCard(creatureToTame);
            DynamicCamera.Instance.FocusOnCreature(creatureToTame);
            // The low-pass filter stays on through every shake and is switched off at the end.
            SoundsManager.ToggleLowPassFilter(true);

            spawnedCard.creatureCardDisplayer.CardAnimator.Dezoom(); // Taming starts after player releases mouse, so if the card is hovered, animation lasts forever (no more hover)
            await UniTask.Delay(500);

            int numberOfShakes = 1;
            if (tamingChance <= 0.95f && tamingChance > 0.5f) numberOfShakes = 2;
            else if (tamingChance <= 0.5f && tamingChance > 0.25f) numberOfShakes = 3;
            else if (tamingChance <= 0.25f && tamingChance > 0.0f) numberOfShakes = 4;

            for (int i = 0; i < numberOfShakes; i++)
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.tamingShake);
                await spawnedCard.creatureCardDisplayer.CardAnimator.ShakeCard();
                await UniTask.Delay(RandomManager.RandomInt(500, 1000));
            }

            // UnfocusCard() is called after player makes his choice

            SoundsManager.ToggleLowPassFilter(false);
            IsPlayingTameAttemptAnimation = false;
        }

        /// <summary>
        /// The camera unfocuses only after the tamed-creature menu finishes.
        /// </summary>
        public async Task PlayTameSuccessAnimation(CreatureInstance creature)
        {
            await TamedCreatureDisplay.Instance.ShowCreatureTamedMenu(creature);

            DynamicCamera.Instance.UnfocusCard();
        }

        public async Task PlayTameFailureAnimation(CreatureInstance creature)
        {
            DynamicCamera.Instance.UnfocusCard();

            await UniTask.Delay(100);
        }

        /// <summary>
        /// Only Add events animate; a missing token or card exits quietly. isBuff starts true and
        /// flips for Negative tokens, so a negative speed token shows as a debuff. Speed and attack
        /// effects wait 250 ms, defense does not, and poison and sleep add their own sounds.
        /// </summary>
        public async Task PlayTokenChangeAnimation(TokenContext tokenChangeContext)
        {
            if (tokenChangeContext.tokenInstance == null)
                return;

            var creature = GetSpawnedCard(tokenChangeContext.target);
            if (creature == null)
                return;
            try
            {
                bool isBuff = tokenChangeContext.tokenContextType == TokenContext.TokenContextType.Add;

                if (tokenChangeContext.tokenContextType == TokenContext.TokenContextType.Add)
                {
                    if (tokenChangeContext.tokenInstance.TokenEffect is SpeedTokenEffect)
                    {
                        if (tokenChangeContext.tokenInstance.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
                        {
                            isBuff = !isBuff;
                        }

                        PlaySound(isBuff);
                        GetCardShaderManager(tokenChangeContext.target).ShowStatChangeEffect(CardShaderManager.StatEffect.Speed, isBuff);
                        await UniTask.Delay(250);
                    }
                    else if (tokenChangeContext.tokenInstance.TokenEffect is AttackDamageTokenEffect)
                    {
                        if (tokenChangeContext.tokenInstance.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
                        {
                            isBuff = !isBuff;
                        }

                        PlaySound(isBuff);
                        GetCardShaderManager(tokenChangeContext.target).ShowStatChangeEffect(CardShaderManager.StatEffect.Attack, isBuff);
                        await UniTask.Delay(250);
                    }
                    else if (tokenChangeContext.tokenInstance.TokenEffect is ReceivedDamageChangeTokenEffect)
                    {
                        if (tokenChangeContext.tokenInstance.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
                        {
                            isBuff = !isBuff;
                        }

                        PlaySound(isBuff);
                        GetCardShaderManager(tokenChangeContext.target).ShowStatChangeEffect(CardShaderManager.StatEffect.Defense, isBuff);
                    }

                    if (tokenChangeContext.tokenInstance.TokenData == ConstantsManager.BattleConfig.poisonToken)
                    {
                        SoundsManager.PlaySound(SoundsManager.SoundsHolder.poisoned);
                    }

                    if (tokenChangeContext.tokenInstance.TokenData == ConstantsManager.BattleConfig.sleepToken)
                    {
                        SoundsManager.PlaySound(SoundsManager.SoundsHolder.asleep);
                    }

                    if (tokenChangeContext.tokenInstance.VfxOnReceiveToken != null)
                    {
                        // The VFX goes to the slot the creature's own battle state reports for it.
                        BattlePosition pos = tokenChangeContext.target.CurrentPlayerState.BattleState.GetCreatureBattlePosition(tokenChangeContext.target);
                        PlayVfx(tokenChangeContext.tokenInstance.VfxOnReceiveToken, pos, new VfxVariables());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while playing token change animation: {e}");
            }
        }

        /// <summary>
        /// Picks the buff or debuff sound by flag.
        /// </summary>
        internal static void PlaySound(bool isBuff)
        {
            if (isBuff)
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.statBuff);
            }
            else
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.statDebuff);
            }
        }
        #endregion

        #region BattleStateRefresh

        public void RefreshEnemyRemainingCounter(BattleState battleState)
        {
            upcomingEnemyDisplayer.RefreshEnemyRemainingCounter(battleState);
        }

        /// <summary>
        /// Async void reconciliation of the views with a BattleState, in order: drop stale views,
        /// fix slots, spawn missing cards, wait a frame, then rebuild attack highlights and tidy
        /// hand slots. Player 1 is the player side, and only player 1's hand is shown.
        /// </summary>
        public async void ForceRefreshEntireBoard(BattleState battleState)
        {
            var player1Board = battleState.Player1State.BoardCreatures;
            var player2Board = battleState.Player2State.BoardCreatures;

            // Destroy all card necessary
            foreach (var spawnedCard in new List<SpawnedCard>(spawnedBoardCards))
            {
                if (player1Board.Values.Contains(spawnedCard.creature) || player2Board.Values.Contains(spawnedCard.creature))
                    continue;

                DestroySpawnedCard(spawnedCard);
            }

            foreach (var spawnedCard in new List<SpawnedCard>(spawnedHandCards))
            {
                if (!battleState.Player1State.Hand.Contains(spawnedCard.creature))
                    DestroySpawnedCard(spawnedCard);
            }

            // Refresh cards
            foreach (var spawnedCard in spawnedBoardCards)
            {
                // Each remaining card is on one of the two boards after the first pass, so First
                // finds its slot key.
                var pos = !player1Board.Values.Contains(spawnedCard.creature)
                    ? player2Board.First(x => x.Value == spawnedCard.creature).Key
                    : player1Board.First(x => x.Value == spawnedCard.creature).Key;

                if (spawnedCard.position != pos)
                {
                    spawnedCard.position = pos;
                    TeleportCardInBoard(spawnedCard.creature, pos);
                }

                spawnedCard.creatureCardDisplayer.RefreshDisplay();
            }

            // Add new cards
            foreach (var pair in player1Board)
            {
                if (GetSpawnedCard(pair.Value) == null)
                    SpawnToBoard(pair.Value, pair.Key, true);
            }

            foreach (var pair in player2Board)
            {
                if (GetSpawnedCard(pair.Value) == null)
                    SpawnToBoard(pair.Value, pair.Key, false);
            }

            foreach (var creature in battleState.Player1State.Hand)
            {
                if (GetSpawnedCard(creature) == null)
                    SpawnCardToHand(creature);

                GetSpawnedCard(creature).creatureCardDisplayer.RefreshDisplay();
            }

            // Wait for a frame so Destroy() passes (prevent .transform.GetChild(0) from returning the card being destroyed)
            await UniTask.NextFrame();

            // All attack highlights are cleared, then rebuilt from both players' pending attacks
            // whose owners have cards.
            foreach (var spawnedCard in spawnedBoardCards)
            {
                spawnedCard.creatureCardDisplayer.UnselectAllAttacks();
            }

            foreach (var attackInstance in battleState.Player1State.PendingAttacks.Concat(battleState.Player2State.PendingAttacks))
            {
                if (GetSpawnedCard(attackInstance.Owner) != null)
                {
                    SetSelectedAttackDisplay(attackInstance.Owner, attackInstance, true);
                }
            }

            RefreshEnemyRemainingCounter(battleState);

            // Clean hand cards
            if (handPositionsHolder.transform.childCount > 1)
            {
                for (int i = 1; i < handPositionsHolder.transform.childCount; i++)
                {
                    if (handPositionsHolder.transform.GetChild(i).childCount == 0)
                    {
                        Destroy(handPositionsHolder.transform.GetChild(i).gameObject);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Detaches from DragDropManager events and stops the navigation coroutine.
        /// </summary>
        private void OnDisable()
        {
            DragDropManager.Instance.OnStartHovering -= OnDragHover;
            DragDropManager.Instance.OnStopHovering -= OnStopHover;
            DragDropManager.Instance.OnStartHolding -= (t) => isCardHeld = true;
            DragDropManager.Instance.OnStartHolding -= OnStartHoldingCard;
            DragDropManager.Instance.OnStopHolding -= (t) => isCardHeld = false;
            DragDropManager.Instance.OnStopHolding -= OnStopHoldingCard;

            StopAllCoroutines();
        }

        /// <summary>
        /// Default shares Normal's value 0, so an unset currentDisplayMode reads as Normal.
        /// </summary>
        public enum DisplayMode
        {
            Normal,
            Default = Normal,
            InventoryNoItem,
            InventoryItemSelected,
            Whistle,
            MoveCard,
            OtherMenu,
            TurnProgress,
            OtherAnimation,
            WaitingForOtherPlayer,
        }
    }
}
