/*
 * Stops the owner from picking attacks on alternating turns. Being played sets the starting state
 * from canAttackAtFirstTurn, and each end of turn flips it. Example: with canAttackAtFirstTurn
 * false, attacks are blocked on the first turn, open on the second, and blocked again on the
 * third.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class LightHeadedTalentEffect : AbstractTalentEffect
{
    public bool canAttackAtFirstTurn;

    [SerializeField, HideInInspector]
    private bool isAttackBlocked;

    protected override void ModifyThisOwnerAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
        if (isAttackBlocked)
        {
            // Adding the talent instance as a blocker is what stops the attack from being
            // selected.
            attackSelectionBlockers.Add(TalentInstance);
        }
    }

    protected override Task OnThisCreaturePlayed()
    {
        isAttackBlocked = !canAttackAtFirstTurn;

        return Task.CompletedTask;
    }

    protected override Task OnEndTurn()
    {
        isAttackBlocked = !isAttackBlocked;

        return Task.CompletedTask;
    }
}
