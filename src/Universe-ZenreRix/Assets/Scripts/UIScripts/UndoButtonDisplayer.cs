/*
 * Drives the battle's undo and redo buttons. Every frame, Update slides each button in or out by
 * the shared visibility rules, sets whether undo can be clicked and shows the uses left. A click
 * passes several guards, then peeks the newest snapshot from the battle manager's undo or redo
 * stack. For a tame attempt below 100 %, undo first asks for confirmation. It then adjusts the use
 * counter, asks DecisionManager for the undo or redo, cancels pending victory and defeat menus,
 * and plays an effect and a notification. A use count of -1 means unlimited.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using static EffectsAPI;
using static BattleState;
using static DisplayScripts.CardSelectionMenu;

public class UndoButtonDisplayer : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI undoButtonText;
    [SerializeField]
    private GameObject undoUsageIndicatorParent;
    public Button undoButton;
    public Button redoButton;
    public Vector2 buttonAwayDisplacement;
    [SerializeField]
    private BattleManager battleManager;
    [SerializeField]
    private VfxDataScriptableObject undoVfxData;
    [SerializeField]
    private VfxDataScriptableObject redoVfxData;

    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;

    private Vector2 initialUndoButtonLocalPosition;
    private Vector2 initialRedoButtonLocalPosition;

    /// <summary>
    /// Set while the tame confirmation dialog is awaited, so both click handlers ignore clicks
    /// until it is answered.
    /// </summary>
    private bool isWaitingForPlayerAnswer;

    /// <summary>
    /// Both flags start true, so a hidden state on the first Update starts the move-away tween; the
    /// Move methods skip when the flag already matches.
    /// </summary>
    private bool isUndoButtonShown = true;
    private bool isRedoButtonShown = true;

    public bool isBlockedByTutorial;
    /// <summary>
    /// Blocks both undo and redo clicks while set.
    /// </summary>
    public bool isDoingUndoAnimation;


    /// <summary>
    /// -1 means unlimited; otherwise the count goes down on undo and up on redo, unless the
    /// snapshot is marked as free.
    /// </summary>
    private int numberOfUndosLeft;

    public LocalizedString undoFailedTameMessage;
    public LocalizedString undoSuccessfulTameMessage;
    public LocalizedString undoNotificationTitle;
    public LocalizedString redoNotificationTitle;

    public static UndoButtonDisplayer Instance { get; private set; }

    public bool IsWaitingForPlayerAnswer => isWaitingForPlayerAnswer;
    public bool IsUndoButtonShown => isUndoButtonShown;
    public bool ActionPerformedThisTurn { get; set; }

    public int NumberOfUndosLeft => numberOfUndosLeft;

    private void Awake()
    {
        // Singleton access; whichever instance wakes last is the one other code reaches.
        Instance = this;
    }

    private void Start()
    {
        initialUndoButtonLocalPosition = undoButton.transform.localPosition;
        initialRedoButtonLocalPosition = redoButton.transform.localPosition;

        numberOfUndosLeft = ConstantsManager.BattleConfig.NumberOfUndosPerBattle;
        // With a configured count of 0 the undo button is deactivated. CommonShouldButtonBeShown
        // then returns false for redo as well, unless the battle has ended, because it checks
        // undoButton.activeSelf.
        undoButton.gameObject.SetActive(HasUndoLeft());
        // The counter indicator is hidden when undos are unlimited.
        undoUsageIndicatorParent.SetActive(numberOfUndosLeft != -1);
    }

    private void Update()
    {
        // While the defeat panel menu is open, no move tweens are started and both buttons stay
        // where they are.
        if (!DefeatPanelDisplay.Instance.IsMenuOpen)
        {
            if (ShouldUndoButtonBeShown())
            {
                MoveUndoIn();
            }
            else
            {
                MoveUndoAway();
            }

            if (ShouldRedoButtonBeShown())
            {
                MoveRedoIn();
            }
            else
            {
                MoveRedoAway();
            }
        }

        // Runs even while the defeat panel menu is open, so the flag follows the visibility rules
        // though no tween was started.
        if (ShouldUndoButtonBeShown() != isUndoButtonShown)
        {
            isUndoButtonShown = ShouldUndoButtonBeShown();
        }

        // With 0 undos left the button can still be shown but cannot be clicked.
        undoButton.interactable = HasUndoLeft();

        // Display limited uses
        if(numberOfUndosLeft == -1)
        {
            // A dash stands for unlimited undos.
            undoButtonText.text = $"-";
        }
        else
        {
            undoButtonText.text = $"{numberOfUndosLeft}";
        }
    }

    public bool ShouldUndoButtonBeShown()
    {
        if (!CommonShouldButtonBeShown())
        {
            return false;
        }

        // Undo needs at least one stored snapshot; redo in the same way needs an undone snapshot.
        if (battleManager.BattleStateSnapshots.Count == 0)
        {
            return false;
        }

        return true;
    }

    private bool ShouldRedoButtonBeShown()
    {
        if (!CommonShouldButtonBeShown()) { return false; }
        if (battleManager.UndidBattleStateSnapshots.Count == 0) { return false; }

        return true;
    }

    /// <summary>
    /// The checks run in order. A tutorial block hides both buttons. A finished battle then shows
    /// them, skipping the display mode, attack selection, inventory, end-check and active-button
    /// checks that follow.
    /// </summary>
    private bool CommonShouldButtonBeShown()
    {
        if (isBlockedByTutorial)
        {
            return false;
        }

        if (battleManager.Progress == BattleManager.BattleProgress.BattleEnded)
        {
            return true;
        }

        if (DisplayScripts.BoardDisplayManager.Instance.CurrentDisplayMode != DisplayScripts.BoardDisplayManager.DisplayMode.Normal)
        {
            return false;
        }

        if (DisplayScripts.BoardDisplayManager.Instance.IsSelectingAttacks)
        {
            return false;
        }

        if (!DisplayScripts.BoardDisplayManager.Instance.IsAllowedToTakeAction())
        {
            return false;
        }

        if (DisplayScripts.InventoryDisplayManager.IsAnyInventoryDisplayed)
        {
            return false;
        }

        if (!battleManager.HasCheckedForBattleEnd)
        {
            return false;
        }

        if (!undoButton.gameObject.activeSelf)
        {
            return false;
        }

        return true;
    }

    private bool HasUndoLeft()
    {
        // True for any positive count or for the unlimited value -1; 0 means used up.
        return numberOfUndosLeft > 0 || numberOfUndosLeft == -1;
    }

    /// <summary>
    /// The method is async void, so the caller does not wait; the guards below drop clicks during
    /// dialogs, real death menus and undo animations.
    /// </summary>
    public async void OnUndoButtonClicked()
    {
        if (!ShouldUndoButtonBeShown())
        {
            return;
        }

        if (isWaitingForPlayerAnswer)
        {
            return;
        }

        if (DefeatPanelDisplay.Instance.IsShowingRealDeathMenu)
        {
            return;
        }


        if (isDoingUndoAnimation)
        {
            return;
        }

        // Peeks without removing; the snapshot is taken off the stack by the undo request further
        // down.
        battleManager.BattleStateSnapshots.TryPeek(out BattleStateSnapshot latestSnapshot);

        if (latestSnapshot == null)
        {
            Debug.LogError("Error in undo, can't find latestSnapshot to undo.");
            return;
        }

        if (latestSnapshot.Metadata.hasTameAttempt)
        {
            var message = latestSnapshot.Metadata.hasFailedTame ? undoFailedTameMessage : undoSuccessfulTameMessage;

            // The chance is turned into a percent rounded to one decimal. Example: 0.12345 gives
            // 12.345, then round(123.45) = 123, so 12.3. A chance of 0.9999996 rounds to 100 and
            // skips the prompt.
            float succesChance = latestSnapshot.Metadata.tameAttemptChance * 100;
            succesChance = Mathf.Round(succesChance * 10f) / 10f;
            if(succesChance < 99.99999f)
            {
                isWaitingForPlayerAnswer = true;
                SetLocalizedStringVariable(message, "creature", latestSnapshot.Metadata.tamedCreatureData.CreatureName);
                SetLocalizedStringVariable(message, "percent", succesChance.ToString());
                // The await lets frames run while the dialog is open. Declining returns before any
                // use is spent.
                var answer = await WindowManager.DisplayYesNoWarning(message);
                isWaitingForPlayerAnswer = false;

                if (!answer)
                {
                    return;
                }
            }
        }

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.undo);

        // Only a positive count is decremented, so -1 stays unlimited and snapshots flagged as
        // free do not cost a use.
        if(numberOfUndosLeft > 0 && !latestSnapshot.Metadata.ShouldNotConsumeUndoUsage)
        {
            numberOfUndosLeft--;
        }

        DecisionManager.Instance.RequestUndoLastTurn();

        // Cancels any pending victory or defeat menu show, since the battle state is being rolled
        // back.
        DefeatPanelDisplay.Instance.CancelMenuShow();
        VictoryPanelDisplay.Instance.CancelMenuShow();

        PlayUndoVfx();
        ShowUndoNotification(latestSnapshot, false);

        // Stats tracking
        SaveManager.SetValue("NumberOfUndosUsedThisRun", SaveManager.GetValue<int>("NumberOfUndosUsedThisRun", 0) + 1);
    }

    public void OnRedoButtonClicked()
    {
        if (!ShouldRedoButtonBeShown())
        {
            return;
        }

        if (isWaitingForPlayerAnswer)
        {
            return;
        }

        if (DefeatPanelDisplay.Instance.IsShowingRealDeathMenu)
        {
            return;
        }


        if (isDoingUndoAnimation)
        {
            return;
        }

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.undo);

        // Redo reads from the undone-snapshot stack, the counterpart of the stack undo reads.
        battleManager.UndidBattleStateSnapshots.TryPeek(out BattleStateSnapshot latestSnapshot);

        if (latestSnapshot == null)
        {
            Debug.LogError("Error in undo, can't find latestSnapshot to undo.");
            return;
        }

        // Gives back the use spent by the matching undo. Example: 2 left, undo makes 1, redo makes
        // 2 again. Unlimited and free snapshots are left alone.
        if (numberOfUndosLeft != -1 && !latestSnapshot.Metadata.ShouldNotConsumeUndoUsage)
        {
            numberOfUndosLeft++;
        }

        DecisionManager.Instance.RequestRedoLastTurn();

        DefeatPanelDisplay.Instance.CancelMenuShow();
        VictoryPanelDisplay.Instance.CancelMenuShow();

        PlayRedoVfx();
        ShowUndoNotification(latestSnapshot, true);
    }

    private void PlayUndoVfx()
    {
        VfxFactory.SpawnVfx(undoVfxData, transform, new VfxVariables());
    }

    private void PlayRedoVfx()
    {
        VfxFactory.SpawnVfx(redoVfxData, transform, new VfxVariables());
    }

    /// <summary>
    /// Picks one message in order of priority: tame attempt, placed creature, retreated creature,
    /// used item, ended turn. If none applies, nothing is shown; otherwise the text is the undo or
    /// redo title, ": " and the message.
    /// </summary>
    private void ShowUndoNotification(BattleStateSnapshot snapshot, bool isRedo)
    {
        var config = ConstantsManager.BattleConfig;

        LocalizedString message = null;
        if (snapshot.Metadata.hasTameAttempt)
        {
            float succesChance = snapshot.Metadata.tameAttemptChance * 100;
            // Same one-decimal rounding as in the confirmation dialog.
            succesChance = Mathf.Round(succesChance * 10f) / 10f;

            message = snapshot.Metadata.hasFailedTame ? config.undoFailedTameAttemptNotification : config.undoSuccessfulTameNotification;
            SetLocalizedStringVariable(message, "creature", snapshot.Metadata.tamedCreatureData.CreatureName);
            SetLocalizedStringVariable(message, "percentage", succesChance.ToString());
        }
        else if (snapshot.Metadata.hasPlacedCreature)
        {
            message = config.undoCardPlacementNotification;
            SetLocalizedStringVariable(message, "creature", snapshot.Metadata.placedOrRetreatedCreature.CreatureName);
        }
        else if (snapshot.Metadata.hasRetreatedCreature)
        {
            message = config.undoCardRetreatNotification;
            SetLocalizedStringVariable(message, "creature", snapshot.Metadata.placedOrRetreatedCreature.CreatureName);
        }
        else if (snapshot.Metadata.hasUsedItem)
        {
            message = config.undoUsedItemNotification;
            SetLocalizedStringVariable(message, "item", snapshot.Metadata.itemUsed.ItemName);
        }
        else if (snapshot.Metadata.hasEndedTurn)
        {
            message = config.undoAttackPhaseNotification;
            SetLocalizedStringVariable(message, "number", snapshot.Metadata.turnCount.ToString());
        }

        if (message != null)
        {
            var notifTitle = isRedo ? redoNotificationTitle : undoNotificationTitle;
            DisplayScripts.NotificationsManager.Instance.DisplaySmallNotification(notifTitle.GetLocalizedString() + ": " + message.GetLocalizedString());
        }
    }

    /// <summary>
    /// Skips when already away unless forced. Killing the running tween first stops an in and an
    /// out tween from fighting. SetUpdate(true) runs the move on unscaled time, so it still plays
    /// when Time.timeScale is 0.
    /// </summary>
    public void MoveUndoAway(bool forceMove=false)
    {
        if (!isUndoButtonShown && !forceMove)
        {
            return;
        }

        undoButton.transform.DOKill();
        undoButton.transform.DOLocalMove(initialUndoButtonLocalPosition + buttonAwayDisplacement, moveAwayDuration).SetUpdate(true);
        isUndoButtonShown = false;
    }

    /// <summary>
    /// Same pattern as MoveUndoAway, moving back to the position captured in Start.
    /// </summary>
    public void MoveUndoIn(bool forceMove = false)
    {
        if (isUndoButtonShown && !forceMove)
        {
            return;
        }

        undoButton.transform.DOKill();
        undoButton.transform.DOLocalMove(initialUndoButtonLocalPosition, moveInDuration).SetUpdate(true);
        isUndoButtonShown = true;
    }

    public void MoveRedoAway(bool forceMove = false)
    {
        if (!isRedoButtonShown && !forceMove)
        {
            return;
        }

        redoButton.transform.DOKill();
        redoButton.transform.DOLocalMove(initialRedoButtonLocalPosition + buttonAwayDisplacement, moveAwayDuration).SetUpdate(true);
        isRedoButtonShown = false;
    }

    public void MoveRedoIn(bool forceMove = false)
    {
        if (isRedoButtonShown && !forceMove)
        {
            return;
        }

        redoButton.transform.DOKill();
        redoButton.transform.DOLocalMove(initialRedoButtonLocalPosition, moveInDuration).SetUpdate(true);
        isRedoButtonShown = true;
    }

    /// <summary>
    /// Restarts the undo button's tween toward its current state, using force so the
    /// already-matching flag does not skip it; the redo button is left alone.
    /// </summary>
    public void RefreshPosition()
    {
        if (isUndoButtonShown)
        {
            MoveUndoIn(true);
        }
        else
        {
            MoveUndoAway(true);
        }
    }
}
