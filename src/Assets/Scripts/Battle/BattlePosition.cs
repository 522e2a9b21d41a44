/*
 * Names one board slot by slot index and side and finds the creature in it through the battle
 * state's per-player BoardCreatures dictionaries. Equality and hashing use only slot and side, so
 * two positions built separately for the same slot match each other. That also lets them act as
 * dictionary or set keys.
 */
using UnityEngine;

public class BattlePosition
{
    public BattleState BattleState { get; private set; }
    public int slotId;
    public bool isPlayer1;

    public BattlePosition(BattleState battleState, int _slotId, bool _isPlayer1)
    {
        this.BattleState = battleState;
        this.slotId = _slotId;
        this.isPlayer1 = _isPlayer1;
    }

    /// <summary>
    /// Builds the position from where the creature currently sits: the slot comes from its current
    /// PlayerState and the side from whether player 1's state owns it.
    /// </summary>
    public BattlePosition(CreatureInstance creature)
    {
        this.BattleState = creature.CurrentPlayerState.BattleState;

        this.slotId = creature.CurrentPlayerState.GetCreatureSlotId(creature);
        this.isPlayer1 = this.BattleState.IsCreatureFromPlayer1(creature);
    }

    public CreatureInstance GetCreature()
    {
        // Returns null whenever the chosen side's dictionary has no entry for slotId, which also
        // covers an empty slot.
        if (!(isPlayer1 ? BattleState.Player1State : BattleState.Player2State).BoardCreatures.TryGetValue(slotId, out var creature))
            return null;

        return creature;
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
            return false;

        var other = (BattlePosition)obj;
        // BattleState is left out of the comparison, so positions with equal slot and side are
        // equal even if they came from different battle states.
        return slotId == other.slotId && isPlayer1 == other.isPlayer1;
    }

    public override int GetHashCode()
    {
        unchecked // Allow overflow
        {
            int hash = 17;
            hash = hash * 23 + slotId.GetHashCode();
            hash = hash * 23 + isPlayer1.GetHashCode();
            return hash;
        }
    }
}
