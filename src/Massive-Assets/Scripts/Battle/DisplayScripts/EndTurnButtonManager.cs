/*
 * Slides the end-turn button in or out as board and battle state change, and on click asks the
 * player to confirm before requesting the end of the turn when some creature still has no pending
 * attack. Update polls ShouldButtonBeShown every frame and calls MoveIn or MoveAway. isButtonShown
 * records the last direction tweened, so a tween starts only when the wanted state changes. Both
 * tweens are measured from the resting position captured in Start. The click handler checks
 * visibility again and refuses re-entry while the confirmation window is open.
 */
using System.Collections.Generic;
using System.Linq;
using DisplayScripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class EndTurnButtonManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so an instance that wakes later replaces an earlier one.
    /// </summary>
    public static EndTurnButtonManager Instance { get; private set; }
    
    public Button endTurnButton;
    /// <summary>
    /// Added to the resting local position to get the hidden position.
    /// </summary>
    public Vector2 buttonAwayDisplacement;
    
    public float moveAwayDuration = .35f;
    public float moveInDuration = .35f;

    public LocalizedString notAllCreaturesSelectedTitle;
    public LocalizedString notAllCreaturesSelectedMessage;
    public LocalizedString yesText;
    public LocalizedString noText;

    private Vector2 initialButtonLocalPosition;

    /// <summary>
    /// Starts true because the button begins at its resting spot; MoveIn and MoveAway compare
    /// against it to skip redundant tweens.
    /// </summary>
    private bool isButtonShown = true;
    
    /// <summary>
    /// True only while the confirmation window is being awaited.
    /// </summary>
    private bool isWaitingForPlayerAnswer;
    public bool IsWaitingForPlayerAnswer => isWaitingForPlayerAnswer;

    /// <summary>
    /// While true, ShouldButtonBeShown returns false whatever the board state.
    /// </summary>
    public bool isBlockedByTutorial;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        initialButtonLocalPosition = endTurnButton.transform.localPosition;
    }


    // Update is called once per frame
    void Update()
    {
        if (ShouldButtonBeShown())
        {
            MoveIn();
            
        }
        else
        {
            MoveAway();
        }

        if (ShouldButtonBeShown() != isButtonShown)
        {
            isButtonShown = ShouldButtonBeShown();
        }
    }

    /// <summary>
    /// Checks blockers in order and returns false at the first one: tutorial block, a display mode
    /// other than Default, attack selection, any open inventory, no player cards on the board, or
    /// the battle-end check not yet done.
    /// </summary>
    public bool ShouldButtonBeShown()
    {
        if (isBlockedByTutorial) return false;
        
        if (BoardDisplayManager.Instance.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Default) return false;

        if (BoardDisplayManager.Instance.IsSelectingAttacks)
        {
            return false;
        }

        if (InventoryDisplayManager.IsAnyInventoryDisplayed)
        {
            return false;
        }

        if (BoardDisplayManager.Instance.NumberOfPlayerCardsOnBoard == 0)
        {
            return false;
        }

        if (!battleManager.HasCheckedForBattleEnd)
        {
            return false;
        }

        return true;
    }

    [SerializeField] private BattleManager battleManager;

    /// <summary>
    /// Returns true when some Player1 board creature with at least one selectable attack owns no
    /// pending attack. Creatures whose attacks are all unselectable, including those with no
    /// attacks at all, are skipped. Example: A has a pending attack, B has a selectable attack but
    /// none pending, so the result is true.
    /// </summary>
    private bool IsThereAnyCreatureWithNoSelectedAttack()
    {
        
        List<AttackInstance> pendingAttacks = FindFirstObjectByType<BattleManager>().BattleState.Player1State
            .PendingAttacks;
        foreach (var creature in FindFirstObjectByType<BattleManager>().BattleState.Player1State.BoardCreatures.Values)
        {
            if (creature.AttackInstances.All(x => !x.CanBeSelected)) continue;
            
            //find any attack related to this creature in the pending attacks
            if (pendingAttacks.Find(x => x.Owner == creature) == null)
            {
                return true;
            }
        }

        return false;
    }

    public async void OnEndTurnButtonClicked()
    {
        // Checked again here because the click can arrive while the button is still tweening away.
        if (ShouldButtonBeShown() == false) return;
        if (isWaitingForPlayerAnswer) return;

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.endTurn);
        if (IsThereAnyCreatureWithNoSelectedAttack())
        {
            // Set before the await, so a second click during the window returns early.
            isWaitingForPlayerAnswer = true;
            LocalizedString selectedDecision = await WindowManager.DisplayWindowSelection(notAllCreaturesSelectedTitle, notAllCreaturesSelectedMessage, ModalWindowBehaviour.StampType.Attention, noText, yesText);
            isWaitingForPlayerAnswer = false;
            // Only noText cancels; any other answer falls through and ends the turn.
            if (selectedDecision == noText)
            {
                return;
            }
        }

        isWaitingForPlayerAnswer = false;
        DecisionManager.Instance.RequestEndTurn(true);
    }

    public void MoveAway(bool forceMove = false)
    {
        if (!isButtonShown && !forceMove) return;
        // DOKill(false) stops the running tween without snapping it to its end, so the new tween
        // starts from wherever the button is now.
        endTurnButton.transform.DOKill(false);
        
        // SetUpdate(true) runs the tween on unscaled time, so it still moves while the time scale
        // is reduced.
        endTurnButton.transform.DOLocalMove(initialButtonLocalPosition + buttonAwayDisplacement,
            moveAwayDuration).SetUpdate(true);
        
        isButtonShown = false;
    }

    public void MoveIn(bool forceMove = false)
    {
        if (isButtonShown && !forceMove) return;
        endTurnButton.transform.DOKill(false);
        
        endTurnButton.transform.DOLocalMove(initialButtonLocalPosition,
            moveInDuration).SetUpdate(true);

        isButtonShown = true;
    }

    /// <summary>
    /// Replays the tween for the current state through forceMove, even though the flag already
    /// matches.
    /// </summary>
    public void RefreshPosition()
    {
        if (isButtonShown)
        {
            MoveIn(true);
        }
        else
        {
            MoveAway(true);
        }
    }
}
