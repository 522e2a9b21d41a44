
/// <summary>
/// Retreats a creature from the board through the battle manager while the static IsRetreatingCard
/// flag is raised. The player 1 undo snapshot is taken before checking that the creature is on its
/// owner's board; a failed check logs an error, lowers the flag and returns early.
/// </summary>
public class RetreatDecision : AbstractDecision
{
    public CreatureInstance creatureToRetreat;
    public bool isPlayer1 = true;
        
    public RetreatDecision(CreatureInstance creatureToRetreat, bool isPlayer1)
    {
        this.creatureToRetreat = creatureToRetreat;
        this.isPlayer1 = isPlayer1;
    }

    public override async void ApplyDecision(BattleState state)
    {
        BattleManager.IsRetreatingCard = true;
        if (isPlayer1)
        {
            SaveUndoSnapshot(state);
        }
        
        if (!state.GetCreaturePlayerState(creatureToRetreat).BoardCreatures.ContainsValue(creatureToRetreat))
        {
            UnityEngine.Debug.LogError($"Can't retreat {creatureToRetreat.CardName} because it's not on the board");
            BattleManager.IsRetreatingCard = false;
            return;
        }
        await state.BattleManager.RetreatCreature(creatureToRetreat);
        BattleManager.IsRetreatingCard = false;
    }
}
