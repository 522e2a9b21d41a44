/*
 * Cycles through the usable moves by turn number, returning null when there are none.
 */
using UnityEngine;

public class UseAttacksSequentiallyAIController : AbstractAIController
{
    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        if (OwnerUsableMoves.Count == 0)
        {
            return null;
        }
        // Turn 5 with 3 usable moves picks index 2.
        return OwnerUsableMoves[this.CurrentTurn % this.OwnerUsableMoves.Count];
    }
}
