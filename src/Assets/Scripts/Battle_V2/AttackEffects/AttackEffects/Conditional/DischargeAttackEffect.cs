/*
 * Builds a damage boost for this attack and adds it whenever the attack's damage is computed. The
 * boost grows at each turn end in which the attack was not used. It is cleared when the attack is
 * used or the creature retreats, is tamed, a battle starts, or a battle ends off the board.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DischargeAttackEffect : AbstractAttackEffect, IBattleEndOutsideOfBoard
{
    public int damageIncrease = 2;
    
    /// <summary>
    /// Serialized so the boost shows in the inspector; e.g. with damageIncrease 2, three turn ends
    /// without using the attack give a boost of 6.
    /// </summary>
    [SerializeField] private int damageBoost = 0;
    
    private bool hasUsedAttack = false;

    protected override Task OnEndTurn()
    {
        if (hasUsedAttack)
        {
            // Set by OnUseAttack, so a turn in which the attack was used adds nothing to the
            // boost.
            hasUsedAttack = false; // turn has ended, so we reset it to pass to the next turn and keep count of this turn
            return Task.CompletedTask;
        }
        
        damageBoost += damageIncrease;
        
        return Task.CompletedTask;
    }

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        statModifier.Add(damageBoost);
    }

    protected override async Task OnUseAttack()
    {
        hasUsedAttack = true;
        await base.OnUseAttack();
        // Cleared only after the base attack has run, so the damage just dealt still includes the
        // boost.
        damageBoost = 0;
    }

    protected override Task OnAfterRetreatThisCreature(BattlePosition formerPosition)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }

    protected override Task OnBattleStart(BattleState battleState)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }

    protected override Task OnTameThisCreature(TameContext tameContext)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }
}
