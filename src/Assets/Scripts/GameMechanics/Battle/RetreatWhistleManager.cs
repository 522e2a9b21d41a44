/*
 * Runs the retreat whistle, a tool limited to a few uses per turn. When opened, it shows a bezier
 * arrow for picking a creature to retreat. Uses are refilled from the battle config whenever
 * battleManager raises OnFinishTurn, and each refill slides the whistle back on screen, while
 * running out slides it off. The player opens it by button or drag and closes it by right-click,
 * cancel, drag end or OnUsedWhistle. For the opponent, SimulateEnemyWhistle animates a second
 * arrow to the target, requests the retreat through DecisionManager, and then waits on a flag that
 * OnFinishRetreat sets when battleManager raises OnRetreat.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class RetreatWhistleManager : MonoBehaviour
{
    [SerializeField] private GameObject bezierArrow;
    [SerializeField] private GameObject enemyBezierArrow;
    [SerializeField] private GameObject whistleObject;
    [SerializeField] private Image whistleImage;
    [SerializeField] private Image whistleOutlineImage;
    [SerializeField] private BattleManager battleManager;
    [SerializeField] private LocalizedString cantRetreatOnlyCardMessage;

    /// <summary>
    /// Remaining retreats this turn; the initial 1 is overwritten in Start by ResetNumberOfUses.
    /// </summary>
    private int numberOfUsesLeft = 1;
    /// <summary>
    /// Absolute rest position captured before any tween; ShowWhistleObject returns here, so the
    /// whistle comes back to the same spot however many relative hide moves came before.
    /// </summary>
    private Vector3 initialWhistleObjectLocalPos;

    public static RetreatWhistleManager Instance { get; private set; }
    public bool IsWhistleEnabled { get; private set; }
    public bool IsDraggingWhistle { get; private set; }

    public LocalizedString CantRetreatOnlyCardMessage => cantRetreatOnlyCardMessage;

    public int NumberOfUsesLeft
    {
        get => numberOfUsesLeft;
        set
        {
            // Unlike DecreaseNumberOfUsesLeft, the setter can also bring the whistle back on
            // screen, because it goes through UpdateWhistleVisibility.
            numberOfUsesLeft = value;
            UpdateWhistleVisibility();
        }
    }

    private void Awake() => Instance = this;

    private void Start()
    {
        // Both subscriptions are removed again in OnDestroy.
        battleManager.OnFinishTurn += ResetNumberOfUses;
        battleManager.OnRetreat += OnFinishRetreat;

        initialWhistleObjectLocalPos = whistleObject.transform.localPosition;
        whistleImage.sprite = DifficultyConfig.CurrentDifficulty.whistle;
        whistleOutlineImage.sprite = DifficultyConfig.CurrentDifficulty.whistleOutline;

        // Runs after the rest position is stored, so the first show tween targets the captured
        // position.
        ResetNumberOfUses();
    }

    private void Update()
    {
        if (IsWhistleEnabled)
        {
            // Closing this way never consumes a use; only OnUsedWhistle decrements the count.
            if (InputManager.FindAction("UI/RightClick").WasPerformedThisFrame() ||
                InputManager.CancelAction.WasPerformedThisFrame())
            {
                SetWhistle(false);
            }
        }
    }

    #region Whistle interactions

    public void OpenWhistleButton()
    {
        // The guard only blocks opening: an already open whistle can still be closed even when no
        // uses or player cards remain.
        if (!CanOpenWhistle() && !IsWhistleEnabled)
            return;

        // Both opening and closing through this button require the right holder to be shown.
        if (!HoldersDisplayManager.Instance.IsRightHolderShown)
            return;

        if (!IsWhistleEnabled)
        {
            // Any card currently held is cancelled before the arrow appears, so a card drag and
            // the whistle arrow are never active together.
            DragDropManager.Instance.CancelHold();
        }

        ToggleWhistle();

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.clickWhistle);
    }

    public void StartDraggingWhistle()
    {
        IsDraggingWhistle = true;
        OpenWhistleButton();
    }

    public void EndDraggingWhistle()
    {
        if (IsWhistleEnabled)
        {
            IsDraggingWhistle = false;
            SetWhistle(false);
        }
    }

    #endregion

    #region State & number of uses management

    /// <summary>
    /// Opening needs at least one use left, at least one player card on the board, and a display
    /// mode other than TurnProgress, OtherMenu or WaitingForOtherPlayer.
    /// </summary>
    private bool CanOpenWhistle()
    {
        if (numberOfUsesLeft <= 0)
            return false;

        if (BoardDisplayManager.Instance.NumberOfPlayerCardsOnBoard <= 0)
            return false;

        var displayMode = BoardDisplayManager.Instance.CurrentDisplayMode;
        if (displayMode == BoardDisplayManager.DisplayMode.TurnProgress ||
            displayMode == BoardDisplayManager.DisplayMode.OtherMenu ||
            displayMode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer)
            return false;

        return true;
    }

    public void DecreaseNumberOfUsesLeft()
    {
        // Example: with 1 use left this drops to 0 and slides the whistle off screen; while the
        // count stays positive nothing moves, since the whistle is already visible.
        numberOfUsesLeft--;
        if (numberOfUsesLeft <= 0)
        {
            HideWhistleObject();
        }
    }

    public void ResetNumberOfUses()
    {
        // If NumberOfRetreatsPerTurn is 0, the whistle is hidden right away.
        numberOfUsesLeft = battleManager.battleConfig.NumberOfRetreatsPerTurn;
        UpdateWhistleVisibility();
    }

    private void UpdateWhistleVisibility()
    {
        if (numberOfUsesLeft <= 0)
        {
            HideWhistleObject();
            return;
        }

        ShowWhistleObject();
    }

    /// <summary>
    /// Hide the whistle when the player can no longer use it
    /// </summary>
    private void HideWhistleObject()
    {
        // Relative move of 600 local units to the right over 0.5 s.
        whistleObject.transform.DOBlendableLocalMoveBy(Vector3.right * 600, 0.5f).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Show the whistle when the player can use it again
    /// </summary>
    private void ShowWhistleObject()
    {
        whistleObject.transform.DOLocalMove(initialWhistleObjectLocalPos, 0.5f).SetEase(Ease.OutBack);
    }

    #endregion

    /// <summary>
    /// Whistle menu Opening/Closing
    /// </summary>
    private void ToggleWhistle()
    {
        SetWhistle(!IsWhistleEnabled);
    }

    public void OnUsedWhistle()
    {
        // The close is delayed by 0.05 s, but the use is consumed immediately, so the hide tween
        // can start before the arrow disappears.
        DOVirtual.DelayedCall(.05f, () => SetWhistle(false));
        DecreaseNumberOfUsesLeft();
    }


    /// <summary>
    /// Change the whistle state and update the display
    /// </summary>
    /// <param name="enable">Open or close the whistle display</param>
    public void SetWhistle(bool enable)
    {
        IsWhistleEnabled = enable;
        // The arrow head is reset before the arrow is shown or hidden, so each opening starts from
        // a fresh head position.
        bezierArrow.GetComponentInChildren<BezierLineArrow>().ResetArrowHeadPosition();
        bezierArrow.SetActive(enable);
    }

    /// <summary>
    /// Checks if the specified creature can currently be retreated.
    /// </summary>
    /// <param name="creature">The player creature to check.</param>
    /// <returns>True if the creature can be retreated, otherwise false.</returns>
    public bool IsCreatureRetreatable(CreatureInstance creature)
    {
        // A dizzy token is the only condition checked here that blocks a retreat.
        if (creature.TokenInstances.Any(x => x.TokenData == ConstantsManager.BattleConfig.dizzyToken))
            return false;

        return true;
    }

    /// <summary>
    /// Does this player have only one card left?
    /// </summary>
    /// <param name="creature"></param>
    /// <returns></returns>
    public bool IsOnlyCardLeft(CreatureInstance creature)
    {
        PlayerState player = creature.CurrentPlayerState;
        // True only when the owner has exactly one creature on the board and an empty draw pile,
        // discard pile and hand.
        if (player.BoardCreatures.Count == 1 && player.DrawPile.Count == 0 && player.DiscardPile.Count == 0 &&
            player.Hand.Count == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Set by OnFinishRetreat and cleared by SimulateEnemyWhistle after its wait, so each enemy
    /// retreat waits for its own OnRetreat event.
    /// </summary>
    private bool finishedRetreat = false;

    /// <summary>
    /// Move the arrow to the target creature
    /// </summary>
    /// <param name="target"></param>
    public async Task SimulateEnemyWhistle(CreatureInstance target)
    {
        BezierLineArrow bezierArrowScript = enemyBezierArrow.GetComponentInChildren<BezierLineArrow>();
        BoardDisplayManager.Instance.GetCardRectTransform(target);

        // The arrow follows a fake mouse position that starts at the arrow's own origin, so the
        // tween below drives it instead of the real cursor.
        bezierArrowScript.useFakeMousePosition = true;
        bezierArrowScript.fakeMouseToWorldPosition = enemyBezierArrow.transform.position;

        enemyBezierArrow.SetActive(true);

        var targetTransform = BoardDisplayManager.Instance.GetCardRectTransform(target);
        var targetCardDisplayer = BoardDisplayManager.Instance.GetCardDisplayer(target);

        // Tweens the fake position from the arrow origin to the target card over 1 s; MoveTo
        // updates the arrow each step.
        await DOTween.To(() => bezierArrowScript.fakeMouseToWorldPosition,
            x => MoveTo(x),
            (Vector2)targetTransform.position,
            1f).SetEase(Ease.InOutCubic, 3f).AsyncWaitForCompletion();

        await UniTask.Delay(100);

        // The retreat is requested only after the arrow has reached the target and paused for 100
        // ms.
        DecisionManager.Instance.RequestRetreat(target, false);

        bezierArrowScript.useFakeMousePosition = false;
        targetCardDisplayer.ButtonSelectedHandler.ForceSelect = false;

        enemyBezierArrow.SetActive(false);

        // Control returns to the caller only after battleManager has raised OnRetreat.
        await UniTask.WaitUntil(() => finishedRetreat);
        finishedRetreat = false;


        void MoveTo(Vector2 position)
        {
            bezierArrowScript.fakeMouseToWorldPosition = position;

            // Once the arrow tip is within 40 units of the card, the card is forced into its
            // selected look until it is cleared above.
            if (Vector2.Distance(position, targetTransform.position) < 40)
            {
                targetCardDisplayer.ButtonSelectedHandler.ForceSelect = true;
            }
        }
    }


    private void OnFinishRetreat() => finishedRetreat = true;

    private void OnDestroy()
    {
        if (battleManager != null)
        {
            battleManager.OnFinishTurn -= ResetNumberOfUses;
            battleManager.OnRetreat -= OnFinishRetreat;
        }
    }
}
