/*
 * Shows an inspection panel for one creature card. Opening it reparents the card's canvas into an
 * animated holder, lifts it to the Foreground sorting layer, turns off its zoom and forces its
 * right-side token info visible. The panel then fills in the name, food icons, danger stars and a
 * summary of the creature's mutations. Closing restores the saved parent and sorting layer,
 * unforces the token info and fades the panel out. Cancel input or the creature's health reaching
 * zero closes it. The panel can also open the creature's bestiary entry or a rename window, but
 * while the rename window is open it refuses both closing and the bestiary.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class RightClickPanel : MonoBehaviour
{
    [SerializeField] private GameObject rightClickPanel;
    [SerializeField] private RectTransform cardHolder;
    [SerializeField] private TextMeshProUGUI cardNameText;
    [SerializeField] private TextMeshProUGUI foodPreferencesText;
    [SerializeField] private TextMeshProUGUI dangerLevelTitle;
    [SerializeField] private TextMeshProUGUI dangerLevelContent;
    [SerializeField] private RectTransform mutationPanel;
    [SerializeField] private TextMeshProUGUI mutationsTitle;
    [SerializeField] private TextMeshProUGUI mutationsContent;
    [SerializeField] private LocalizedString mutationsTitleString;
    [SerializeField] private LocalizedString dangerLevelTitleString;
    [SerializeField] private LocalizedString healthMutationString;
    [SerializeField] private LocalizedString speedString;
    [SerializeField] private PanelInfoDisplayer mutationsPanelInfoDisplayer;
    [SerializeField] private PanelInfoDisplayer dangerLevelPanelInfoDisplayer;
    [SerializeField] private RectTransform infoButton;
    [SerializeField] private RectTransform renameButton;
    [SerializeField] private RectTransform titleLayoutGroup;

    /// <summary>
    /// The three idle settings drive the looping tilt started in StartCardIdleAnimation.
    /// </summary>
    [SerializeField] private float cardIdleAnimationDuration = 1.5f;
    [SerializeField] private float cardIdleMaxYRotation = 10f;
    [SerializeField] private float cardIdleMaxXRotation = 5f;

    [SerializeField] private RenameWindowManager renameWindowManager;

    /// <summary>
    /// The parent the card returns to on close; it is only stored when the card is not already
    /// under the holder, so reopening never records the holder itself.
    /// </summary>
    private RectTransform originalCardHolderParent;
    private CreatureCardDisplayer displayedCreature;

    private CanvasGroup panelCanvasGroup;

    public static RightClickPanel Instance { get; set; }

    [SerializeField] private List<LocalizedString> DangerLevels => ConstantsManager.BattleConfig.dangerLevels;

    public bool IsMenuOpen => rightClickPanel?.activeSelf ?? false;
    public CreatureCardDisplayer
        DisplayedCreature => displayedCreature; // The creature displayer that is shown in the menu

    public Canvas PanelCanvas => GetComponent<Canvas>();

    /// <summary>
    /// Saved as a layer name and converted back to an ID on close.
    /// </summary>
    private string inspectedCardPreviousSortingLayer;

    private void Awake() => Instance = this;

    private void Start()
    {
        panelCanvasGroup = rightClickPanel.GetComponent<CanvasGroup>();
        StartCardIdleAnimation();
    }

    private void Update()
    {
        if (IsMenuOpen)
        {
            if (InputManager.CancelAction.WasPressedThisFrame())
            {
                HideRightClickPanel();
            }
            // Closes once the inspected creature's health is zero or below; with no displayed
            // creature the lifted comparison is false.
            if (DisplayedCreature?.DisplayedCreature.CurrentHealth <= 0)
            {
                HideRightClickPanel();
            }
        }
    }

    /// <summary>
    /// Make the displayed card rotate back and forth between the left and right of its collider
    /// </summary>
    private void StartCardIdleAnimation()
    {
        cardHolder.DOKill();
        // The card starts tilted to (+X max, −Y max). The Y loop sweeps 2×Y over the full
        // duration, and the X loop sweeps −X in half that time. With the defaults, Y swings from
        // −10 to +10 over 1.5 s while X swings between 5 and 0 every 0.75 s, so the card nods
        // twice per side-to-side sweep.
        cardHolder.localEulerAngles = new Vector3(cardIdleMaxXRotation, -cardIdleMaxYRotation, 0);
        cardHolder.DOBlendableLocalRotateBy(new Vector3(0, cardIdleMaxYRotation * 2, 0), cardIdleAnimationDuration)
            .SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        cardHolder.DOBlendableLocalRotateBy(new Vector3(-cardIdleMaxXRotation, 0, 0), cardIdleAnimationDuration / 2)
            .SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Opening is allowed in Default mode, in OtherMenu while the card selection menu is open, and
    /// always when no BoardDisplayManager exists, as outside a battle.
    /// </summary>
    private bool CanOpenMenu()
    {
        if (BoardDisplayManager.Instance != null)
        {
            if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.OtherMenu &&
                BoardDisplayManager.Instance.cardSelectionMenu.IsMenuOpen)
                return true;

            if (BoardDisplayManager.Instance.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Default)
                return false;
        }

        return true;
    }

    public void ShowRightClickPanel(CreatureCardDisplayer creatureCardDisplayer)
    {
        if (!CanOpenMenu())
            return;

        displayedCreature = creatureCardDisplayer;

        rightClickPanel.SetActive(true);
        panelCanvasGroup.DOFade(1, 0.2f);
        // What gets moved is the RectTransform of the nearest parent Canvas, not the displayer
        // object itself.
        var creatureCard = creatureCardDisplayer.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        if (creatureCard.parent.GetComponent<RectTransform>() != cardHolder)
        {
            originalCardHolderParent = creatureCard.parent.GetComponent<RectTransform>();
        }

        creatureCard.transform.SetParent(cardHolder);

        // The previous layer is read from overrideSortingLayer; on close it is written back to
        // both that field and the canvas.
        inspectedCardPreviousSortingLayer = SortingLayer.IDToName(displayedCreature.CardAnimator.overrideSortingLayer);
        displayedCreature.CardAnimator.CardCanvas.sortingLayerID = SortingLayer.NameToID("Foreground");

        // The card is de-zoomed and then locked against zooming, so hover zoom does not fight the
        // holder's position and scale.
        displayedCreature.CardAnimator.Dezoom();
        displayedCreature.CardAnimator.MoveCardDown();

        displayedCreature.CardAnimator.disableZoom = true;

        MoveCreatureCard(creatureCard);

        // Make the creature card's tokens always visible
        displayedCreature.rightTokenInfoManager.forceDisplay = true;
        displayedCreature.leftTokenInfoManager.HideInfo();
        displayedCreature.rightTokenInfoManager.ShowInfo();

        RefreshCardDetailsDisplay();
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openRightClickMenu);
    }

    private void RefreshCardDetailsDisplay()
    {
        // A censored creature shows "???" instead of its name.
        cardNameText.text = displayedCreature.IsNameCensored ? "???" : displayedCreature.DisplayedCreature.CreatureData.CreatureName;
        infoButton.gameObject.SetActive(IsInfoButtonDisplayable());
        renameButton.gameObject.SetActive(IsRenameButtonDisplayable());
        // Forces the rebuild right after the buttons are toggled, so the title group resizes in
        // the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(titleLayoutGroup);

        foodPreferencesText.text = Alimentation.GetFoodPreferenceIcons(displayedCreature.DisplayedCreature);

        dangerLevelTitle.text = dangerLevelTitleString.GetLocalizedString();
        dangerLevelContent.text = GetDangerLevelString();
        dangerLevelPanelInfoDisplayer.RefreshLayout();

        // Only display Mutations section if the card has any mutation
        mutationPanel.gameObject.SetActive(displayedCreature.DisplayedCreature.HasAnyMutation);
        if (mutationPanel.gameObject.activeSelf)
        {
            mutationsTitle.text = mutationsTitleString.GetLocalizedString();
            mutationsContent.text = GetMutationContentString();
            mutationsPanelInfoDisplayer.RefreshLayout();
        }

        // Only display Mutations section if the bonuses are visible
        if (mutationsContent.text == "")
        {
            mutationPanel.gameObject.SetActive(false);
        }
    }

    private bool IsInfoButtonDisplayable()
    {
        // Outside battle and without a forced pause, the info button is hidden while the run's
        // card selection or items menu is open; otherwise it is hidden only for banned creatures.
        if ((PauseMenuManager.instance?.isOutsideOfBattle ?? false) && !PauseMenuManager.instance.ShouldForcePause)
        {
            if (RunManager.Instance.CardSelectionMenu.IsMenuOpen ||
                RunManager.Instance.ItemsOutsideBattleMenu.IsMenuOpen)
            {
                return false;
            }
        }

        return !displayedCreature.DisplayedCreature.CreatureData.isBanned;
    }

    private bool IsRenameButtonDisplayable()
    {
        // During a run, renaming is offered only for creatures in the player's collection;
        // otherwise it is offered for any creature that is not player 2's.
        if (RunManager.Instance != null)
        {
            return RunManager.Instance.PlayerCreatures.Contains(displayedCreature.DisplayedCreature);
        }

        return !displayedCreature.DisplayedCreature.IsPlayer2Creature;
    }

    private string GetDangerLevelString()
    {
        int dangerLevel = displayedCreature.DisplayedCreature.DangerLevel;

        // Display a bunch of stars depending on the danger Level
        string result = "<cspace=-0.5em>";
        // Example: danger level 2 gives two star sprites inside a negative character-spacing tag,
        // then a space and DangerLevels[2]; a level outside the list returns just "???".
        for (int i = 0; i < dangerLevel; i++)
        {
            result += "<sprite name=danger_star>";
        }

        result += "</cspace>";

        if (dangerLevel >= DangerLevels.Count || dangerLevel < 0)
        {
            return "???";
        }
        else
        {
            result = result + " " + DangerLevels[dangerLevel].GetLocalizedString();
        }

        return result;
    }

    private string GetMutationContentString()
    {
        string result = "";

        var creature = displayedCreature.DisplayedCreature;

        // Boosts from all health mutations are summed, so +3 and −1 show as 2, and a zero sum adds
        // no line.
        int healthBoost = creature.Mutations.Where(m => m is MaxHealthMutation)
            .Sum(m => (m as MaxHealthMutation).healthBoost);

        if (healthBoost != 0)
        {
            EffectsAPI.SetLocalizedStringVariable(healthMutationString, "value", healthBoost.ToString());
            var localizedHealth = healthMutationString.GetLocalizedString() + "\n";
            // For a negative value, every "+" is removed from the localized line, so it does not
            // show a plus before the minus sign.
            if (healthBoost < 0)
                localizedHealth = localizedHealth.Replace("+", "");
            result += localizedHealth;
        }

        var speedBoost = creature.Mutations.Where(m => m is SpeedMutation)
            .Sum(m => (m as SpeedMutation).speedBoost);
        if (speedBoost != 0)
        {
            EffectsAPI.SetLocalizedStringVariable(speedString, "value", speedBoost.ToString());
            var localizedSpeed = speedString.GetLocalizedString() + "\n";
            if (speedBoost < 0)
                localizedSpeed = localizedSpeed.Replace("+", "");
            result += localizedSpeed;
        }

        // A talent mutation without a generated talent is logged and skipped instead of adding a
        // line.
        foreach (var talent in creature.Mutations.Where(m => m is TalentMutation).Cast<TalentMutation>())
        {
            if (talent.GeneratedTalent == null)
            {
                Debug.LogError($"Talent mutation {talent} has no generated talent");
                continue;
            }

            result += talent.GeneratedTalent.TalentName + "\n";
        }

        foreach (var attack in creature.Mutations.Where(m => m is AttackMutation).Cast<AttackMutation>())
        {
            result += attack.GeneratedAttack.AttackName + "\n";
        }


        return result;
    }

    /// <summary>
    /// Kills any tweens on the card, then scales it to 1 and moves it to local zero of its current
    /// parent over 0.35 s; the move ignores time scale, so it still plays while the game is paused.
    /// </summary>
    private Tween MoveCreatureCard(RectTransform creatureCard)
    {
        var duration = 0.35f;
        creatureCard.transform.DOKill();

        creatureCard.transform.DOScale(1, duration).SetEase(Ease.OutBack);
        return creatureCard.transform.DOLocalMove(Vector3.zero, duration).SetUpdate(true).SetEase(Ease.OutBack);
    }

    public void HideRightClickPanel()
    {
        if (renameWindowManager.IsMenuOpen) return;

        var creatureCard = displayedCreature.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        // Hiding mirrors ShowRightClickPanel by returning the card to its stored parent and
        // restoring its sorting layer.
        creatureCard.transform.SetParent(originalCardHolderParent);

        displayedCreature.CardAnimator.overrideSortingLayer =
            SortingLayer.NameToID(inspectedCardPreviousSortingLayer);
        displayedCreature.CardAnimator.CardCanvas.sortingLayerID =
            SortingLayer.NameToID(inspectedCardPreviousSortingLayer);

        displayedCreature.CardAnimator.disableZoom = false;

        // Make the creature card's tokens only visible when hovering over them
        displayedCreature.rightTokenInfoManager.forceDisplay = false;
        displayedCreature.rightTokenInfoManager.HideInfo();

        MoveCreatureCard(creatureCard);

        // The fade ignores time scale, and the panel is deactivated only when the fade finishes,
        // so IsMenuOpen stays true for that 0.1 s.
        panelCanvasGroup.DOFade(0, 0.1f).SetUpdate(true).OnComplete(() => { rightClickPanel.SetActive(false); });
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.closeRightClickMenu);
    }


    /// <summary>
    /// Scroll the bestiary until you find the creature's card type, and open the page on the right entry 
    /// </summary>
    public async void OpenCreatureBestiaryEntry()
    {
        // check if rename window is not opened
        if (renameWindowManager.IsMenuOpen) return;

        // The panel is hidden first, and the bestiary opens 100 ms later.
        HideRightClickPanel();
        await UniTask.Delay(100);

        PauseMenuManager.instance.DisableShaking = true;

        PauseMenuManager.instance.OpenBestiary();
        // Bestiary categories are indexed from zero, so the category is danger level minus one.
        BestiaryManager.Instance.LoadFirstPageOfCategory(displayedCreature.DisplayedCreature.DangerLevel - 1);
        BestiaryManager.Instance.OpenCreaturePage(displayedCreature.DisplayedCreature.CreatureData);

        PauseMenuManager.instance.DisableShaking = false;
    }

    public void OpenRenameWindow()
    {
        renameWindowManager.ShowRenameWindow(displayedCreature.DisplayedCreature);
    }

    private void OnDestroy()
    {
        // Stops the infinite idle rotation loops started in Start.
        cardHolder.DOKill();
    }
}
