
/// <summary>
/// Moves a creature to a new board slot through the battle manager; being async void, it returns to
/// its caller before the move finishes and saves no undo snapshot.
/// </summary>
public class MoveCardInBoardDecision : AbstractDecision {
    public CreatureInstance creatureToMove;
    public int newSlotId;
    public MoveCardInBoardDecision(CreatureInstance creatureToMove, int newSlotId)
    {
        this.creatureToMove = creatureToMove;
        this.newSlotId = newSlotId;
    }
    public override async void ApplyDecision(BattleState state) {
        await state.BattleManager.MoveCardToOtherSlot(creatureToMove, newSlotId, false);
    }
}
