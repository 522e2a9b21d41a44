/*
 * Grows a damage boost each time an item is used on this creature or on another creature, and adds
 * it to this attack's damage while it is above zero. The boost goes back to zero when the creature
 * is played or retreats, and when the battle ends off the board. It also resets after this attack
 * is used, if resetWhenUsed is set.
 */
using System.Threading.Tasks;
using UnityEngine;

public class ExtraDamageAfterUsingItemAttackEffect : AbstractAttackEffect, IBattleEndOutsideOfBoard
{
    public int damageIncreaseUponItemUse = 1;

    public bool resetWhenUsed = true;
    
    [SerializeField, HideInInspector] private int damageBoost = 0;

    protected override Task OnThisCreaturePlayed()
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }

    protected override Task OnAfterRetreatThisCreature(BattlePosition formerPosition)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }

    protected override Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        // Using the creature's other moves leaves the boost in place; e.g. with
        // damageIncreaseUponItemUse 1, two item uses and then this attack deal 2 extra damage, and
        // the boost then resets.
        if (move == AttackInstance && resetWhenUsed)
        {
            damageBoost = 0;
        }

        return Task.CompletedTask;
    }

    protected override Task OnAfterItemUsedOnThisCreature(ItemInstance itemUsed)
    {
        // Each item use adds the same step, whichever creature the item targeted.
        damageBoost += damageIncreaseUponItemUse;
        
        return Task.CompletedTask;
    }

    protected override Task OnAfterItemUsedOnOtherCreature(CreatureInstance itemTarget, ItemInstance itemUsed)
    {
        damageBoost += damageIncreaseUponItemUse;
        
        return Task.CompletedTask;
    }

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        if (damageBoost > 0)
        {
            statModifier.Add(damageBoost);
        }
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        damageBoost = 0;
        return Task.CompletedTask;
    }
}
