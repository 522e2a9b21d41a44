/*
 * Selects moves for a creature that revives fallen allies. It tracks ally deaths across calls
 * through two serialized fields: when the count drops, it records the turn. On the first call it
 * uses the first usable move. Afterwards it revives while fewer than two allies remain, prefers
 * the time-paradox move, and otherwise uses the first usable move.
 */
using UnityEngine;

public class FormerPioneerAIController : AbstractAIController
{
    [SerializeField, HideInInspector]
    private int lastTurnAMinionDied = -1;
    
    [SerializeField, HideInInspector]
    private int previousNumberOfAllies = 2;
    
    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        // First one is always the first usable move
        if (LastSelectedMove == null && OwnerUsableMoves.Count > 0)
        {
            return OwnerUsableMoves[0];
        }

        var currentNumberOfAllies = this.EffectsAPI.GetCreatureAllies(this.Owner).Count;
        
        // Example: allies go from 2 to 1 during turn 4, so turn 4 is recorded.
        if (currentNumberOfAllies < this.previousNumberOfAllies)
        {
            this.lastTurnAMinionDied = CurrentTurn;
        }

        // Stored after the comparison so the next call compares against this turn's count.
        this.previousNumberOfAllies = currentNumberOfAllies;

        var reviveMove = this.GetOwnerMoveByAttackEffect<ReviveAllyAttackEffect>();
        
        if (NeedsToRevive(currentNumberOfAllies))
        {
            
            return reviveMove;
        }

        var rndValue = RandomManager.RandomFloat(0, 1);
        var timeParadoxMove = this.GetOwnerMoveByAttackEffect<TimeParadoxAttackEffect>();

        AttackInstance attackInstance = null;
        // Time paradox is taken whenever it is usable and the roll is below 1; otherwise the first
        // usable move is taken.
        if (rndValue < 1f && timeParadoxMove != null)
        {
            attackInstance = timeParadoxMove;
        }
        else if (OwnerUsableMoves.Count > 0)
        {
            attackInstance = OwnerUsableMoves[0];
        }
        
        if (attackInstance != null) return attackInstance;
        
        blacklistedMoves = new()
        {
            reviveMove,
            this.GetOwnerMoveByAttackEffect<TimeParadoxAttackEffect>(),
        };
        
        return base.GetAttackToUse(blacklistedMoves);
        
    }

    private bool NeedsToRevive(int currentNumberOfAllies)
    {
        var reviveMove = this.GetOwnerMoveByAttackEffect<ReviveAllyAttackEffect>();

        // False when no revive move is usable. After the drop on turn 4, on turn 4 with one ally,
        // 4 >= 4 and 1 < 2 hold, so it revives.
        return this.CurrentTurn >= this.lastTurnAMinionDied && currentNumberOfAllies < 2 && reviveMove != null;
    }
}
