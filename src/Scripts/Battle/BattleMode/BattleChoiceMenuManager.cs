/*
 * Fills the encounter choice panel with one card per enemy and per item of an EncounterChoice,
 * shows the event's name, description and icon, and sets the board sprite from the encounter
 * biome. DisplayEncounterChoice drives the flow: it clears old cards, builds new ones through
 * CardFactory, adjusts each with ApplyCardSettings, then waits a frame before resizing the items
 * row and wiring explicit gamepad navigation. Creature cards report selection back through
 * hoveredCreatureCard, which Update reads to open the right-click panel from non-mouse input. A
 * locale-change handler, bound once, rewrites the event text for the choice last displayed.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using static SpellInstance;

public class BattleChoiceMenuManager : MonoBehaviour, ICardHolder
{
    [SerializeField] private GameObject battleChoiceMenu = null;
    public GameObject BattleChoiceMenu => battleChoiceMenu;
    [SerializeField] private Transform enemiesHolder = null;
    public GameObject EnemiesHolder => enemiesHolder.gameObject;
    [SerializeField] private RectTransform emptySingleEnemyHolderPrefab = null;
    [SerializeField] private Transform itemsHolder = null;
    public GameObject ItemsHolder => itemsHolder.gameObject;
    [SerializeField] private HorizontalLayoutGroup itemsHorizontalLayoutGroup = null;
    [SerializeField] private RectTransform eventPanelHolder = null;
    public RectTransform EventPanelHolder => eventPanelHolder;

    [SerializeField] private TextMeshProUGUI eventName = null;
    [SerializeField] private TextMeshProUGUI eventDescription = null;
    [SerializeField] private Image eventIcon = null;
    [SerializeField] private Image backgroundImage = null;
    /// <summary>
    /// Tint for an unseen creature's illustration background; the illustration itself takes its
    /// tint from the battle config instead.
    /// </summary>
    [SerializeField] private Color backgroundUnseenSilouhetteColor;
    [SerializeField] private CanvasGroup interactablesCanvasGroup = null;

    private EncounterChoice displayedChoice = null;
    /// <summary>
    /// Creature card currently selected, set and cleared by handlers that ApplyCardSettings
    /// attaches; an unselect only clears it if it still points at that same card, so an unselect
    /// from a different card leaves it untouched.
    /// </summary>
    private CreatureCardDisplayer hoveredCreatureCard = null;

    void Update()
    {
        // Mouse users reach the right-click action through the card itself, so this path serves
        // other devices only, and it is skipped while the panel is already open.
        if (InputManager.RightClickMenuAction.WasPerformedThisFrame() && !InputManager.Instance.IsUsingMouse && !RightClickPanel.Instance.IsMenuOpen)
        {
            OpenRightClickMenuForHighlightedCard();
        }
    }

    void OpenRightClickMenuForHighlightedCard()
    {
        if (hoveredCreatureCard == null)
        {
            return;
        }
        // Invoking the card's own event runs the handler added in ApplyCardSettings, which opens
        // RightClickPanel for that card.
        hoveredCreatureCard.ButtonSelectedHandler.onCardRightClick?.Invoke();
    }

    /// <summary>
    /// Declared async void, so callers cannot await it; the size and navigation steps finish one
    /// frame after the call returns.
    /// </summary>
    public async void DisplayEncounterChoice(EncounterChoice choiceToDisplay)
    {
        displayedChoice = choiceToDisplay;
        battleChoiceMenu.SetActive(true);
        // Destroy defers removal to the end of the frame, so old cards remain children until then;
        // the await further down keeps later child-index lookups from landing on them.
        ClearChildren();
        RefreshEventDescription();
        backgroundImage.sprite = choiceToDisplay.encounterData.biome.board;


        foreach (CreatureInstance enemy in choiceToDisplay.enemies)
        {
            Transform holder = Instantiate(emptySingleEnemyHolderPrefab, enemiesHolder);
            AbstractCardDisplayer cardDisplayer = CardFactory.Instance.InstantiateCreatureCard(enemy, holder, this).Item2;
            ApplyCardSettings(cardDisplayer);
            ApplySilouhetteIfUnseen((CreatureCardDisplayer)cardDisplayer);
        }

        for (int i = 0; i < choiceToDisplay.items.Count; i++)
        {
            ItemInstance item = choiceToDisplay.items[i];
            AbstractCardDisplayer cardDisplayer = CardFactory.Instance.InstantiateItemCard(item, itemsHolder, this).Item2;
            cardDisplayer.CardAnimator.disableVerticalMovement = false;
            cardDisplayer.CardAnimator.moveUpValue = 130;
            cardDisplayer.CardAnimator.blockedCameraMoveUpValue = 130;
            ApplyCardSettings(cardDisplayer);
        }

        // The authored spacing is captured once, on the first display, so each later call computes
        // from that value instead of compounding earlier reductions.
        if (!spacingInitialized)
        {
            spacingInitialized = true;
            horizontalGroupInitialSpacing = itemsHorizontalLayoutGroup.spacing;
        }

        // Guards against subscribing OnLocaleChanged again on every display; OnDestroy removes the
        // subscription.
        if (!hasBindedLocalizationEvent)
        {
            hasBindedLocalizationEvent = true;
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        // More than four items tighten spacing by 15: with an authored spacing of 40, five items
        // use 25 while four still use 40.
        itemsHorizontalLayoutGroup.spacing = choiceToDisplay.items.Count > 4 ? horizontalGroupInitialSpacing - 15 : horizontalGroupInitialSpacing;
        // Waiting one frame lets destroyed cards disappear and the layout run before sizes and
        // child indices are read.
        await UniTask.NextFrame();
        UpdateBottomPanelPositioning();
        SetExplicitItemsNavigation();
    }
    private void RefreshEventDescription()
    {
        EncounterChoice encounterChoice = displayedChoice;
        eventName.text = encounterChoice.diaryEvent.EventData.EventName;
        // The description repeats the event name as a bold small-caps prefix ahead of the short
        // description.
        eventDescription.text = $"<b><smallcaps>{encounterChoice.diaryEvent.EventData.EventName}:</smallcaps></b> {encounterChoice.diaryEvent.EventData.ShortDescription}";
        eventIcon.sprite = encounterChoice.diaryEvent.EventData.SmallIcon;
    }
    /// <summary>
    /// Gives each item card explicit navigation: left and right go to neighbouring items by child
    /// index, up goes to the first enemy card's button, and the ends of the row get no left or
    /// right target. Child i must match displayedChoice.items[i], which holds because items are
    /// instantiated in list order into a holder emptied beforehand.
    /// </summary>
    private void SetExplicitItemsNavigation()
    {
        Button topmostEnemyItem = enemiesHolder.GetChild(0).GetComponentInChildren<AbstractCardDisplayer>().CardDragger.Button;
        GameObject fightButton = EncounterChoiceMenu.Instance.FightButton.GetComponentInChildren<Button>().gameObject;

        for (int i = 0; i < displayedChoice.items.Count; i++)
        {
            ItemInstance item = displayedChoice.items[i];
            CardDragger cardDragger = itemsHolder.GetChild(i).GetComponentInChildren<AbstractCardDisplayer>().CardDragger;
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;
            if (i > 0)
            {
                navigation.selectOnLeft = itemsHolder.GetChild(i - 1).GetComponentInChildren<AbstractCardDisplayer>().CardDragger.Button;
            }
            if (i < displayedChoice.items.Count - 1)
            {
                navigation.selectOnRight = itemsHolder.GetChild(i + 1).GetComponentInChildren<AbstractCardDisplayer>().CardDragger.Button;
            }
            navigation.selectOnUp = topmostEnemyItem;
            cardDragger.Button.navigation = navigation;
            if (cardDragger.Button is BetterButton betterButton)
            {
                // Listing the fight button makes BetterButton ignore it when testing whether these
                // items are obstructed, for both navigation and interactability.
                betterButton.obstructersThatDontCount = new List<GameObject> { fightButton };
            }
        }

    }
    private void UpdateBottomPanelPositioning()
    {
        // Four or more items take another 20 off the spacing of the layout group on itemsHolder,
        // after which the size fitter recomputes the holder's size from its children.
        if (displayedChoice.items.Count >= 4)
        {
            HorizontalLayoutGroup layoutGroup = itemsHolder.GetComponent<HorizontalLayoutGroup>();
            layoutGroup.spacing -= 20f;
        }
        itemsHolder.GetComponent<HorizontalLayoutGroupSizeFitter>().AdjustSize();
        RectTransform itemsHolderRect = itemsHolder.GetComponent<RectTransform>();
        Vector2 initialPos = itemsHolderRect.anchoredPosition;
        float width = itemsHolderRect.sizeDelta.x;
        float halfWidth = width / 2f;
    }
    /// <summary>
    /// The casts require every card button to be a BetterButton and throw otherwise. Navigation is
    /// confined to the card's canvas or its grandparent canvas, and obstructed cards become
    /// non-interactable.
    /// </summary>
    private void ApplyCardSettings(AbstractCardDisplayer cardDisplayer)
    {
        ((BetterButton)cardDisplayer.CardDragger.Button).onlyAllowNavigationWithinParentCanvas = true;
        ((BetterButton)cardDisplayer.CardDragger.Button).allowNanigationWithinGrandparentCanvas = true;
        ((BetterButton)cardDisplayer.CardDragger.Button).makeNonInteractableWhenObstructed = true;
        if (cardDisplayer is CreatureCardDisplayer creatureCardDisplayer)
        {
            // Handlers are added to a freshly instantiated card, so each card carries exactly one
            // set.
            creatureCardDisplayer.ButtonSelectedHandler.onCardRightClick += () =>
            {
                RightClickPanel.Instance.ShowRightClickPanel(creatureCardDisplayer);
            };
            creatureCardDisplayer.ButtonSelectedHandler.onCardSelected += () => { hoveredCreatureCard = creatureCardDisplayer; };
            creatureCardDisplayer.ButtonSelectedHandler.onCardUnselected += () => { if (hoveredCreatureCard == creatureCardDisplayer) hoveredCreatureCard = null; };
        }
        cardDisplayer.CardAnimator.overrideSortingLayer = SortingLayer.NameToID("Default");
        // Cards on this panel are for viewing and inspection only, so dragging is turned off.
        cardDisplayer.CardDragger.allowDrag = false;
    }
    /// <summary>
    /// Only undiscovered creatures get the silhouette, and endless-mode abominations are exempt;
    /// the name is censored and both illustration layers are tinted.
    /// </summary>
    private void ApplySilouhetteIfUnseen(CreatureCardDisplayer creatureCardDisplayer)
    {
        if(creatureCardDisplayer.DisplayedCreature.CreatureData.DiscoveryStatus != BestiaryCreatureProfile.DiscoveryStatus.Undiscovered)
        {
            return;
        }
        if (EndlessModeGenerator.IsEndlessAbomination(creatureCardDisplayer.DisplayedCreature))
        {
            return;
        }
        creatureCardDisplayer.IsNameCensored = true;
        creatureCardDisplayer.illustrationDisplayer.illustrationImage.color = ConstantsManager.BattleConfig.creatureUnseenSilouhetteColor;
        creatureCardDisplayer.illustrationDisplayer.BackgroundImage.color = backgroundUnseenSilouhetteColor;
    }

    private void ClearChildren()
    {
        foreach (Transform child in enemiesHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in itemsHolder)
        {
            Destroy(child.gameObject);
        }
    }

    private bool spacingInitialized = false;
    private float horizontalGroupInitialSpacing = 0;
    private bool hasBindedLocalizationEvent = false;
    /// <summary>
    /// Builds a punch-scale ripple across the enemy cards, each starting 0.05 s after the previous:
    /// three enemies start at 0, 0.05 and 0.1 s, running from last to first when startFromBeginning
    /// is false. SetUpdate(true) runs the tweens on unscaled time, so they play even when time
    /// scale is zero.
    /// </summary>
    public Sequence GetCreatureCardsAnimation(bool startFromBeginning = true)
    {
        Sequence sequence = DOTween.Sequence();
        for (int i = 0; i < enemiesHolder.childCount; i++)
        {
            int index = startFromBeginning ? i : enemiesHolder.childCount - 1 - i;
            Tween tween = enemiesHolder.GetChild(index).GetComponent<RectTransform>().transform.DOPunchScale(new Vector3(0.1f, 0.1f, 1f), 0.2f).SetUpdate(true);
            sequence.Insert(i * 0.05f, tween);
        }
        return sequence;
    }
    public void HideInteractables()
    {
        // Hides at once and blocks input; ShowInteractables fades it back in.
        interactablesCanvasGroup.interactable = false;
        interactablesCanvasGroup.alpha = 0f;
    }
    public void ShowInteractables()
    {
        // Killing any running fade first stops two fades from competing; interactable only returns
        // once the 0.2 s fade completes.
        interactablesCanvasGroup.DOKill();
        interactablesCanvasGroup.DOFade(1f, 0.2f).SetUpdate(true).OnComplete(delegate ()
        {
            interactablesCanvasGroup.interactable = true;
        });
    }
    private void OnLocaleChanged(Locale locale)
    {
        RefreshEventDescription();
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        hasBindedLocalizationEvent = false;
    }
}
