/// <summary>
/// Places a creature into a board slot for either player, saving an undo snapshot first only for
/// player 1 so undo returns to the state before placement. The static IsPlacingCard flag stays
/// raised until the awaited placement finishes.
/// </summary>
public class PlaceCardToBoardDecision : AbstractDecision
{
    public CreatureInstance creatureToPlace;
    public int slotId;
    public bool isPlayer1;
    
    public PlaceCardToBoardDecision(CreatureInstance creatureToPlace, int slotId, bool isPlayer1)
    {
        this.creatureToPlace = creatureToPlace;
        this.slotId = slotId;
        this.isPlayer1 = isPlayer1;
    }
    
    public override async void ApplyDecision(BattleState state)
    {
        BattleManager.IsPlacingCard = true;

        if (isPlayer1)
        {
            SaveUndoSnapshot(state);
        }
        await state.BattleManager.PlaceCardToBoard(state.GetPlayerState(isPlayer1), creatureToPlace, slotId);
        BattleManager.IsPlacingCard = false;
    }
}
