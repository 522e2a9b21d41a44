/*
 * Shows a set of encounter choices as side-by-side cards that the player pages through with arrow
 * buttons, and hands the picked one back to an awaiting caller. ShowChoices rebuilds the cards,
 * opens the panel and awaits a TaskCompletionSource. SelectEncounter resolves that source, usually
 * through OnPressedFightButton with the card currently shown. ShowNextChoice and
 * ShowPreviousChoice change shownChoiceIndex and keep the old and new cards active during the
 * slide, while MoveToSelectedChoice animates and locks input. A battle or wave counter is redrawn
 * on each ShowChoices call and whenever the locale changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class EncounterChoiceMenu : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened menu.
    /// </summary>
    public static EncounterChoiceMenu Instance { get; private set; }
    
    [SerializeField]
    private RectTransform panel;
    [SerializeField]
    private GameObject choicePrefab;
    [SerializeField]
    private Transform choiceParent;
    [SerializeField]
    private Button nextButton;
    [SerializeField]
    private Button previousButton;
    [SerializeField]
    private GameObject fightButton;
    [SerializeField]
    private Transform rotatingWheel;
    
    /// <summary>
    /// Turned off when ShowChoices opens the panel and back on in HideChoices.
    /// </summary>
    [SerializeField]
    private List<GameObject> disableWhenMenuOpen = new List<GameObject>();

    [SerializeField]
    private TextMeshProUGUI battleNumberIndicator;
    [SerializeField]
    private LocalizedString battleNumberString;
    [SerializeField]
    private LocalizedString waveNumberString;
    

    /// <summary>
    /// Position of the visible card in spawnedChoices' enumeration; it drives the slide offset,
    /// arrow visibility and which key the fight button picks.
    /// </summary>
    private int shownChoiceIndex;
    /// <summary>
    /// Non-null only while ShowChoices is waiting; SelectEncounter does nothing when it is null.
    /// </summary>
    private TaskCompletionSource<EncounterChoice> completeSelectionTask;
    
    [SerializeField]
    public RightClickPanel diaryRightClickPanel;
    private CanvasGroup canvasGroup;
    private Sequence creatureCardAnimation;
    private Tween rotatingWheelTween;
    private Tween rightArrowTween;
    private Tween leftArrowTween;
    /// <summary>
    /// True while MoveToSelectedChoice animates, so arrow presses in that window are dropped.
    /// </summary>
    private bool blockInput = false;

    public Button NextButton => nextButton;
    public Button PreviousButton => previousButton;
    public GameObject FightButton => fightButton;
    public bool ShouldHideInteractables { get; set; } = false;
    public bool IsMenuOpen => panel.gameObject.activeSelf;
    
    /// <summary>
    /// Maps each shown choice to its card; OnPressedFightButton reads Keys and the paging code
    /// reads Values by the same index, relying on both enumerating in the same order.
    /// </summary>
    private Dictionary<EncounterChoice, GameObject> spawnedChoices = new Dictionary<EncounterChoice, GameObject>();
    /// <summary>
    /// Kept so a locale change can redraw the counter without the choice list.
    /// </summary>
    private int shownBattleNumber;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        RectTransform nextArrow = NextButton.GetComponent<RectTransform>();
        RectTransform previousArrow = PreviousButton.GetComponent<RectTransform>();
        // The arrows bob 10 units outward and back every 0.6 s forever; OnDestroy kills these
        // looping tweens.
        rightArrowTween = nextArrow.DOAnchorPosX(nextArrow.anchoredPosition.x + 10f, 0.6f)
            .SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        leftArrowTween = previousArrow.DOAnchorPosX(previousArrow.anchoredPosition.x - 10f, 0.6f)
            .SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        canvasGroup = panel.GetComponent<CanvasGroup>();
        
        // Paired with the removal in OnDestroy.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void Update()
    {
        // Rechecked every frame so the cards stop taking clicks while a pause, card selection or
        // right-click panel is over them.
        canvasGroup.interactable = IsMenuInteractable();
    }

    private bool IsMenuInteractable()
    {
        if (PauseMenuManager.instance.IsPaused)
        {
            return false;
        }
        
        if (RunManager.Instance.CardSelectionMenu.IsMenuOpen)
        {
            return false;
        }

        if (RightClickPanel.Instance.IsMenuOpen)
        {
            return false;
        }
        
        return true;
    }

    public async Task<EncounterChoice> ShowChoices(List<EncounterChoice> choices)
    {
        // Replaced on every call, so only the latest ShowChoices is resolved by SelectEncounter.
        completeSelectionTask = new TaskCompletionSource<EncounterChoice>();
        // Cards from the previous call are destroyed and the map emptied before new ones are
        // built; a duplicate choice in the list would make Add throw.
        foreach (GameObject choice in spawnedChoices.Values)
        {
            Destroy(choice);
        }
        
        spawnedChoices.Clear();

        for (int i = 0; i < choices.Count; i++)
        {
            EncounterChoice choice = choices[i];
            GameObject newChoice = Instantiate(choicePrefab, choiceParent);
            BattleChoiceMenuManager menuManager = newChoice.GetComponent<BattleChoiceMenuManager>();
            menuManager.DisplayEncounterChoice(choice);
            newChoice.SetActive(true);
            spawnedChoices.Add(choice, newChoice);
        }
        
        // Lays the cards out in a row one card-width apart: with 800-unit cards, indices 0, 1 and
        // 2 sit at x = 0, 800 and 1600.
        for (int i = 0; i < spawnedChoices.Count; i++)
        {
            RectTransform menu = spawnedChoices.Values.ElementAt(i).GetComponent<RectTransform>();
            menu.anchoredPosition = new Vector2(i * menu.rect.width, menu.anchoredPosition.y);
        }
        
        // choices must be non-empty; the counter uses the first choice's battle number for the
        // whole set.
        shownBattleNumber = choices[0].battleNumber;
        UpdateBattleCounterDisplay();
        
        shownChoiceIndex = 0;
        // Passing the same index twice leaves only the first card active.
        EnableRelevantChoices(shownChoiceIndex, shownChoiceIndex);
        // Slides to card 0 and plays its creature animation as if Next had been pressed.
        MoveToSelectedChoice(true);

        SetObjectsToDisableActivation(false);
        panel.gameObject.SetActive(true);
        
        if (ShouldHideInteractables)
        {
            HideInteractables();
        }

        // Suspends until SelectEncounter sets a result; the panel stays open afterwards and is
        // closed only by HideChoices.
        await completeSelectionTask.Task;

        EncounterChoice chosenEncounter = (completeSelectionTask.Task.Result);
        // Cleared so that later SelectEncounter calls are ignored until the next ShowChoices.
        completeSelectionTask = null;

        return chosenEncounter;
    }

    private void UpdateBattleCounterDisplay()
    {
        int battleNumber = shownBattleNumber;
        int waveNumber = EndlessModeGenerator.GetWaveIndex(battleNumber);
        
        battleNumberIndicator.text = GetBattleCounterText(battleNumber, waveNumberString, battleNumberString);

        // In Endless mode a wave index of 11 or more, shown to the player as wave 12 or more,
        // unlocks the achievement; a negative index skips the check.
        if (GameModeManager.CurrentRules.bossMode == GameRules.BossMode.Endless && waveNumber >= 0)
        {
            if (waveNumber - 1 >= 10)
            {//wave number, that you reach in endless, which should unlock achievement
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.HighWaveInEndless);
            }
        }
        
        Debug.Log($"Showing battle number: {battleNumber}");
    }

    /// <summary>
    /// Static so other screens can build the same text. Endless mode with a non-negative wave index
    /// shows index + 1; otherwise the zero-based battle number is shown one-based against the total
    /// encounter count, e.g. battleNumber 2 with 10 encounters fills in 3 and 10.
    /// </summary>
    public static string GetBattleCounterText(int battleNumber, LocalizedString waveNumberString, LocalizedString battleNumberString)
    {
        int waveIndex = EndlessModeGenerator.GetWaveIndex(battleNumber);
        if (GameModeManager.CurrentRules.bossMode == GameRules.BossMode.Endless && waveIndex >= 0)
        {
            EffectsAPI.SetLocalizedStringVariable(waveNumberString, "number", (waveIndex + 1).ToString());
            return waveNumberString.GetLocalizedString();
        }
        else
        {
            int maxBattleCount = DiaryProgressionManager.Instance.encounters.encounters.Count;
            EffectsAPI.SetLocalizedStringVariable(battleNumberString, "currentBattleNumber", (battleNumber + 1).ToString());
            EffectsAPI.SetLocalizedStringVariable(battleNumberString, "maxBattleNumber", maxBattleCount.ToString());
            return battleNumberString.GetLocalizedString();
        }
    }

    /// <summary>
    /// async void: callers do not wait, so blockInput is what keeps clicks out until the whole
    /// sequence ends about 310 ms later.
    /// </summary>
    private async void MoveToSelectedChoice(bool pressedNext = true)
    {
        blockInput = true;
        RectTransform choiceParentRect = choiceParent.GetComponent<RectTransform>();
        // Shifts the row left by one parent width per index, so index 2 moves it to -2 × width
        // over 0.3 s.
        choiceParentRect.DOAnchorPosX(-shownChoiceIndex * choiceParentRect.rect.width, 0.3f).SetEase(Ease.InOutSine);
        // The arrows hide at the ends of the row, while the index arithmetic in the paging methods
        // still wraps.
        previousButton.gameObject.SetActive(shownChoiceIndex != 0);
        nextButton.gameObject.SetActive(!(shownChoiceIndex == spawnedChoices.Count - 1));

        rotatingWheelTween?.Kill();
        // Kills the previous wheel tween first so two tweens never drive the wheel at once; the
        // wheel turns to 0 degrees on the first card and 90 on any other.
        rotatingWheelTween = DOTween.To(() => rotatingWheel.eulerAngles.z, 
            x => rotatingWheel.eulerAngles = new Vector3(0, 0, x),shownChoiceIndex == 0 ? 0 : 90,.55f)
            .SetEase(Ease.OutBack, 0.6f);
        
        // Gives the slide a head start before the creature cards animate.
        await Task.Delay(200);
        
        creatureCardAnimation?.Kill();
        creatureCardAnimation = spawnedChoices.Values.ElementAt(shownChoiceIndex)
            .GetComponentInChildren<BattleChoiceMenuManager>().GetCreatureCardsAnimation(pressedNext);
        creatureCardAnimation.Play();
        
        await Task.Delay(110);
        blockInput = false;
    }

    /// <summary>
    /// Deactivates every card and reactivates only the old and new ones, so just those two are
    /// drawn while the row slides between them.
    /// </summary>
    private void EnableRelevantChoices(int index, int oldIndex)
    {
        for (int i = 0; i < spawnedChoices.Count; i++)
        {
            spawnedChoices.Values.ElementAt(i).gameObject.SetActive(false);
        }
        
        spawnedChoices.Values.ElementAt(oldIndex).SetActive(true);
        spawnedChoices.Values.ElementAt(index).SetActive(true);
    }
    
    public void ShowNextChoice()
    {
        if (blockInput)
        {
            return;
        }
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.rotateArrowsClick);
        int oldIndex = shownChoiceIndex;
        // Wraps from the last card to the first: with 3 cards, index 2 becomes 0.
        shownChoiceIndex = (shownChoiceIndex + 1) % spawnedChoices.Count;
        EnableRelevantChoices(shownChoiceIndex, oldIndex);
        MoveToSelectedChoice();
        // After the 0.3 s slide the card that was left is switched off; oldIndex is captured, so
        // later presses do not change which card this hides.
        DOVirtual.DelayedCall(0.3f, () => { spawnedChoices.Values.ElementAt(oldIndex).gameObject.SetActive(false); });
    }

    public void ShowPreviousChoice()
    {
        if (blockInput)
        {
            return;
        }
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.rotateArrowsClick);
        int oldIndex = shownChoiceIndex;
        // Wraps from the first card to the last: with 3 cards, index 0 becomes 2.
        shownChoiceIndex = shownChoiceIndex == 0 ? spawnedChoices.Count - 1 : shownChoiceIndex - 1;
        EnableRelevantChoices(shownChoiceIndex, oldIndex);
        MoveToSelectedChoice(false);
        DOVirtual.DelayedCall(0.3f, () => { spawnedChoices.Values.ElementAt(oldIndex).gameObject.SetActive(false); });
    }

    private void SetObjectsToDisableActivation(bool active)
    {
        foreach (GameObject o in disableWhenMenuOpen)
        {
            o.SetActive(active);
        }
    }

    /// <summary>
    /// Undoes ShowChoices' opening steps and restores the objects it hid.
    /// </summary>
    public void HideChoices()
    {
        panel.gameObject.SetActive(false);
        SetObjectsToDisableActivation(true);
    }
    
    public void SelectEncounter(EncounterChoice encounter)
    {
        // Ignored when no ShowChoices call is waiting.
        completeSelectionTask?.SetResult(encounter);
    }

    /// <summary>
    /// Forwards to every spawned card; ShowChoices calls it after building the cards when
    /// ShouldHideInteractables is set.
    /// </summary>
    public void HideInteractables()
    {
        foreach (GameObject spawnedChoice in spawnedChoices.Values)
        {
            spawnedChoice.GetComponent<BattleChoiceMenuManager>().HideInteractables();
        }
    }
    
    public void ShowInteractables()
    {
        foreach (GameObject spawnedChoice in spawnedChoices.Values)
        {
            spawnedChoice.GetComponent<BattleChoiceMenuManager>().ShowInteractables();
        }
    }

    /// <summary>
    /// Ignored while the tamed creature display is open.
    /// </summary>
    public void OnPressedInventoryButton()
    {
        if (DisplayScripts.TamedCreatureDisplay.Instance.IsMenuOpen)
            return;
        RunManager.Instance.ShowItemsButton();
    }

    public void OnPressedDeckButton()
    {
        if (DisplayScripts.TamedCreatureDisplay.Instance.IsMenuOpen)
            return;
        RunManager.Instance.ShowCreaturesButton();
    }

    public void OnPressedFightButton()
    {
        // Fighting is refused while any of these three menus is open.
        if (DisplayScripts.TamedCreatureDisplay.Instance.IsMenuOpen || RunManager.Instance.CardSelectionMenu.IsMenuOpen ||
            RunManager.Instance.ItemsOutsideBattleMenu.IsMenuOpen)
        {
            return;
        }
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.startFightClick);
        // Picks the key at the shown index, the same index the paging code uses on Values.
        EncounterChoice encounter = spawnedChoices.Keys.ElementAt(shownChoiceIndex);
        SelectEncounter(encounter);
    }
    
    private void OnLocaleChanged(Locale locale)
    {
        // Refills the localized counter text in the new language.
        UpdateBattleCounterDisplay();
    }

    private void OnDestroy()
    {
        // Looping and in-flight tweens are killed so they stop touching this object's transforms
        // after it is destroyed.
        creatureCardAnimation?.Kill();
        rotatingWheelTween?.Kill();
        rightArrowTween?.Kill();
        leftArrowTween?.Kill();

        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

}
