/*
 * Undoes the last turn by popping the newest battle snapshot, pushing a snapshot of the present
 * state onto the redo stack, and restoring the popped one. RestoreSnapshot rebuilds the board and
 * both inventories and then awaits BattleManager.OnAfterUndo.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;

public class UndoLastTurnDecision : AbstractDecision
{
    public override void ApplyDecision(BattleState state)
    {        
        BattleState.BattleStateSnapshot currentState = state.BattleManager.BattleStateSnapshots.Pop();

        // Save a snapshot of the current state to redo later
        BattleState.BattleStateSnapshot redoState = new BattleState.BattleStateSnapshot(state);
        // Copying the popped metadata keeps the redo entry describing the same action that is
        // being undone.
        redoState.Metadata = currentState.Metadata;
        state.BattleManager.UndidBattleStateSnapshots.Push(redoState);

        RestoreSnapshot(state, currentState);
    }

    /// <summary>
    /// Because the method is async void, callers such as ApplyDecision continue without waiting. A
    /// null snapshot does nothing.
    /// </summary>
    public static async void RestoreSnapshot(BattleState state, BattleState.BattleStateSnapshot snapshot)
    {
        if (snapshot != null)
        {            
            // The flag stays true from before the restore until 100 ms after the displays refresh.
            UndoButtonDisplayer.Instance.isDoingUndoAnimation = true;
            
            snapshot.Restore(state);

            // Items listed in ItemsUsedInFailedTamingAttempts are dropped from player 1's restored
            // items, so an undo never gives them back. Player 2's items are not filtered.
            var currentItems = state.Player1State.Items;
            
            // Remove items that have been used in failed taming attempts
            foreach (var item in state.BattleManager.ItemsUsedInFailedTamingAttempts)                            
                if (currentItems.Contains(item))
                    currentItems.Remove(item);
                
            state.Player1State.SetItems(currentItems);

            state.BattleManager.boardDisplayManager.ForceRefreshEntireBoard(state);
            InventoryDisplayManager.MainInstance.LoadItems(state.Player1State.Items);
            InventoryDisplayManager.EnemyInstance.LoadItems(state.Player2State.Items);

            await UniTask.Delay(100);

            UndoButtonDisplayer.Instance.isDoingUndoAnimation = false;
            Debug.Log("Restored snapshot");

            await state.BattleManager.OnAfterUndo();
        }
    }
}
