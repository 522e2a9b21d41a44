/*
 * Raises this move's damage by one for each earlier use in the current battle. Each use increments
 * accumulatedBoost and queues a message after the attack sequence, and ModifyThisAttackDamage adds
 * the boost, so the third use deals base damage plus 2. The counter resets at battle start, when
 * the creature is tamed, and when the battle ends off the board.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class RepeatedStrikeAttackEffect : AbstractAttackEffect, IBattleEndOutsideOfBoard
{
  [SerializeField] private int accumulatedBoost;
    protected override Task OnBattleStart(BattleState battleState)
    {
        accumulatedBoost = 0;
        return Task.CompletedTask;
    }

    protected override Task OnTameThisCreature(TameContext tameContext)
    {
        accumulatedBoost = 0;
        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureUseThisMove()
    {
        accumulatedBoost += 1;
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, false);
    }

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        if (accumulatedBoost > 0)
        {
            statModifier.Add(accumulatedBoost);
        }
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        accumulatedBoost = 0;
        return Task.CompletedTask;
    }

    public UnityEngine.Localization.LocalizedString notificationContent;
}
