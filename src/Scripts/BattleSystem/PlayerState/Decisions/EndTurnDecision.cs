/*
 * Ends a player's turn selection, refusing while a turn is resolving. For player 1 during premove
 * decisions it pushes an undo snapshot marked as a turn end, then updates the display's
 * waiting-for-other-player flag.
 */
using UnityEngine;

public class EndTurnDecision : AbstractDecision
{
    public bool isPlayer1 = true;
    public EndTurnDecision(bool isPlayer1)
    {
        this.isPlayer1 = isPlayer1;
    }
    
    public override void ApplyDecision(BattleState state)
    {
        if (state.BattleManager.Progress == BattleManager.BattleProgress.TurnInProgress)
        {
            Debug.LogError("Cannot end turn while turn is in progress");
            return;
        }

        state.GetPlayerState(isPlayer1).finishedTurnSelection = true;

        if (isPlayer1 && state.BattleManager.Progress == BattleManager.BattleProgress.PremoveDecisions)
        {
            var snapshot = SaveUndoSnapshot(state);
            if (snapshot != null)
            {
                snapshot.Metadata.hasEndedTurn = true;
                // Records the turn the snapshot leads into, one past the current count, so undo
                // can tell which turn it returns to.
                snapshot.Metadata.turnCount = state.TurnCount + 1;
            }
        }

        DisplayScripts.BoardDisplayManager.Instance.isWaitingForOtherPlayer = state.Player1State.finishedTurnSelection && !state.Player2State.finishedTurnSelection;
    }
    
}
