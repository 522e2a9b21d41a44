/*
 * Reapplies the most recently undone snapshot: the current state is pushed onto the undo stack
 * under the restored snapshot's metadata, so undoing again comes back here, and then the popped
 * snapshot is written into the live state.
 */
using Cysharp.Threading.Tasks;

public class RedoTurnDecision : AbstractDecision
{

    public override async void ApplyDecision(BattleState state)
    {
        UndoButtonDisplayer.Instance.isDoingUndoAnimation = false;
        var snapshotToRestore = state.BattleManager.UndidBattleStateSnapshots.Pop();
        
        // Update existing snapshot with new state but keeping the metadata.
        var newSnapshot = new BattleState.BattleStateSnapshot(state);
        newSnapshot.Metadata = snapshotToRestore.Metadata;
        state.BattleManager.BattleStateSnapshots.Push(newSnapshot);
        
        UndoLastTurnDecision.RestoreSnapshot(state, snapshotToRestore);
        await UniTask.Delay(100);
        UndoButtonDisplayer.Instance.isDoingUndoAnimation = false;
    }
}
