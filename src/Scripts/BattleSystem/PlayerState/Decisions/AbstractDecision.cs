
public abstract class AbstractDecision {

    /// <summary>
    /// This method is only meant to be called by the BattleManager. Do not call this method directly.
    /// </summary>
    /// <param name="state"></param>
    public abstract void ApplyDecision(BattleState state);

    protected BattleState.BattleStateSnapshot SaveUndoSnapshot(BattleState state)
    {
        var snapshot = new BattleState.BattleStateSnapshot(state);
        state.BattleManager.BattleStateSnapshots.Push(snapshot);
        state.BattleManager.UndidBattleStateSnapshots.Clear(); // If we are making a decision after an undo, we clear the redo stack.
        return snapshot;
    }
}
