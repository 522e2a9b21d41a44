/*
 * Shows one-time hints after the main tutorial is completed, and decides whether the two parts of
 * the taming advice should appear. Update polls each frame and starts the undo hint or the
 * right-click hint. Each hint sets isShowingTutorialMessage before its first await, which stops
 * later frames from starting a second copy. The global SaveManager flags stay false until a hint's
 * message completes, so each hint shows once across sessions. Start subscribes a handler that
 * shows part 2 of the taming advice when a battle starts. OnDisable removes that handler.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class GenericTutorial : MonoBehaviour
{
    public static GenericTutorial Instance { get; private set; }
    BattleManager battleManager;

    [SerializeField]
    private LocalizedString undoTutorialMessage;
    [SerializeField]
    private LocalizedString rightClickTutorialMessage;
    [SerializeField]
    private LocalizedString rightClickTutorialMessageWithController;
    [SerializeField]
    private LocalizedString tamingAdvicePart1;
    public LocalizedString TamingAdvicePart1 => tamingAdvicePart1;
    [SerializeField]
    private LocalizedString tamingAdvicePart2;
    public LocalizedString TamingAdvicePart2 => tamingAdvicePart2;
    [SerializeField]
    private LocalizedString tamingAdviceTitle;
    public LocalizedString TamingAdviceTitle => tamingAdviceTitle;

    private bool isShowingTutorialMessage = false;

    /// <summary>
    /// This public static flag outlives the instance. It is cleared here only after the part-2
    /// dialog completes.
    /// </summary>
    public static bool shouldShowTameAdvicePart2 = false;

    //The index of the diary encounter to stop showing the taming advice.
    const int encounterIndexToStopShowingTamingAdvice = 6;


    private void Awake()
    {
        // Awake runs before any Start, so other scripts can reach Instance from their Start.
        Instance = this;
    }

    private void Start()
    {
        battleManager = FindFirstObjectByType<BattleManager>();
        battleManager.OnBattleStartedAsync += PlayTamingAdvice2OnBattleStart;

    }

    /// <summary>
    /// Because Update awaits the undo hint, the right-click check inside this same call runs only
    /// after the undo hint finishes. Other frames skip both hints while isShowingTutorialMessage is
    /// true.
    /// </summary>
    private async void Update()
    {
        if (ShouldShowUndoTutorial())
        {
           await PlayUndoTutorial();
        }

        if (ShouldShowRightClickTutorial())
        {
            await PlayRightClickTutorial();
        }
    }

    private bool ShouldShowUndoTutorial()
    {
        if (SaveManager.GetGlobalValue("HasSeenUndoTutorial", false))
            return false;

        if (isShowingTutorialMessage)
            return false;

        if (!SaveManager.IsTutorialCompleted)
            return false;

        return true;
    }

    private bool ShouldShowRightClickTutorial()
    {
        if (SaveManager.GetGlobalValue("HasSeenRightClickTutorial", false))
            return false;

        if (isShowingTutorialMessage)
            return false;

        if (!SaveManager.IsTutorialCompleted)
            return false;

        // Needs at least encounter number 1.
        if (DiaryProgressionManager.Instance.LatestEncounterNumber < 1)
            return false;

        // Needs at least one creature with a mutation on the board. An empty board also returns
        // false, because All is true for no elements.
        if (battleManager.BattleState.GetAllBoardCreatures().All(c=> !c.HasAnyMutation))
            return false;

        return true;
    }


    private async UniTask PlayUndoTutorial()
    {
        isShowingTutorialMessage = true;

        //We wanna wait for the first turn to be completed before showing the tutorial
        await UniTask.WaitUntil(() => battleManager.BattleStateSnapshots.Count > 0);
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);

        // The undo button must be visible before it can be highlighted.
        await UniTask.WaitUntil(() => UndoButtonDisplayer.Instance.IsUndoButtonShown);

        //We then wait for 0.3 seconds so that the undo button lerps into position.
        await UniTask.WaitForSeconds(.3f);

        RectTransform undoButtonTransform = UndoButtonDisplayer.Instance.undoButton.GetComponent<RectTransform>();
        await BattleTutorialManager.Instance.ShowTutorialMessage(undoTutorialMessage.GetLocalizedString(), BattleTutorialManager.TextPosition.Right, undoButtonTransform);

        // The global flag is written only after the message task completes.
        SaveManager.SetGlobalValue<bool>("HasSeenUndoTutorial", true);
        isShowingTutorialMessage = false;
    }

    private async UniTask PlayRightClickTutorial()
    {
        Debug.Log("Playing right click tutorial");
        isShowingTutorialMessage = true;
        //We wanna wait for the first turn.
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > 0);
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);
        await UniTask.WaitForSeconds(.3f);

        // The text depends on the input device in use when the message is shown.
        LocalizedString tutorialMessage = InputManager.Instance.IsUsingMouse ? rightClickTutorialMessage : rightClickTutorialMessageWithController;
        await BattleTutorialManager.Instance.ShowTutorialMessage(tutorialMessage.GetLocalizedString(), BattleTutorialManager.TextPosition.Top);

        SaveManager.SetGlobalValue<bool>("HasSeenRightClickTutorial", true);
        isShowingTutorialMessage = false;
    }

    //—————————————————————————————
    //   TAMING ADVICE
    //—————————————————————————————

    public bool ShouldShowTamingAdvicePart1()
    {
        // Returns false once the game has been beaten, or when the vanilla victory level is
        // anything other than -1.
        if (SaveManager.GetGlobalValue("HasBeatenTheGame", false) || UnlockablesManager.GetGameModeVictoryHighestDifficultyLevel(GameModeManager.VanillaGameMode) != -1)
            return false;


        if (!SaveManager.IsTutorialCompleted)
            return false;


        if (DiaryProgressionManager.Instance == null)
            return false;


        // For every encounter index from 0 to 5 the expected count stays at 1. For example, at
        // encounter 3 with 0 newly tamed creatures, the check 0 >= 1 fails, so the advice is
        // shown.
        int expectedNewlyTamedCreatures = 1;
        int encounterIndex = DiaryProgressionManager.Instance.currentEncounterIndex;

        if (encounterIndex == 0)
            expectedNewlyTamedCreatures = 1;
        else if (encounterIndex >= encounterIndexToStopShowingTamingAdvice)
        {
            expectedNewlyTamedCreatures = 0;
            return false;
        }


        // Having tamed enough creatures in this battle hides the advice.
        if (battleManager.BattleState.Player1State.NewlyTamedCreatures.Count >= expectedNewlyTamedCreatures)
            return false;

        return true;
    }


    public bool ShouldShowTamingAdvicePart2()
    {
        if (SaveManager.GetGlobalValue("HasBeatenTheGame", false) || UnlockablesManager.GetGameModeVictoryHighestDifficultyLevel(GameModeManager.VanillaGameMode) != -1)
            return false;

        if (!SaveManager.IsTutorialCompleted)
            return false;

        // Unlike part 1, a null DiaryProgressionManager does not block part 2; only the static
        // flag decides.
        if (DiaryProgressionManager.Instance != null && DiaryProgressionManager.Instance.currentEncounterIndex >= encounterIndexToStopShowingTamingAdvice)
            return false;

        return shouldShowTameAdvicePart2;
    }

    /// <summary>
    /// Any exception is caught and logged here, so it does not escape to whatever awaits this
    /// handler at battle start.
    /// </summary>
    private async Task PlayTamingAdvice2OnBattleStart()
    {
        try
        {
            if (ShouldShowTamingAdvicePart2())
            {
                // Waits 500 ms after battle start before showing the dialog.
                await UniTask.Delay(500);
                await WindowManager.DisplayOkWarning(TamingAdvicePart2, TamingAdviceTitle);

                // The flag is cleared only after the dialog completes, so part 2 appears once each
                // time the flag is set.
                shouldShowTameAdvicePart2 = false;
            }
        } 
        catch(System.Exception e)
        {
            Debug.LogError($"Error showing taming advice 2: {e} {e.StackTrace}");
        }
    }

    private void OnDisable()
    {
        // Removes the handler that Start added, so it does not run after this object is disabled.
        battleManager.OnBattleStartedAsync -= PlayTamingAdvice2OnBattleStart;
    }
}
