/*
 * Raises damage taken by the owner by damageIncrease times Amount. For example, 1 with 2 stacks
 * turns a hit of 3 into 5.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class ReceivedDamageChangeTokenEffect : AbstractTokenEffect, IReceiveDamageTrigger
{
    public int BeforeReceiveDamagePriority => 10;
    public int damageIncrease = 1;

    Task IReceiveDamageTrigger.OnAfterReceivedDamage(DamageContext damageContext)
    {
        return Task.CompletedTask;
    }

    Task IReceiveDamageTrigger.OnBeforeReceivedDamage(DamageContext damageContext)
    {
        if (damageContext.victim == TokenOwner)
        {
            // Damage from a poison token instance or from any item is exempt and passes through
            // unchanged.
            if (damageContext.damageSource is TokenInstance tokenInstance &&
                tokenInstance.TokenData == ConstantsManager.BattleConfig.poisonToken)
                return Task.CompletedTask;
            
            if (damageContext.damageSource is ItemInstance)
                return Task.CompletedTask;
            
            damageContext.damageValue += damageIncrease * TokenInstance.Amount;
        }

        return Task.CompletedTask;
    }
}
