/*
 * Hits the target as many times as GetNumberOfEchoUsageThisBattle returns, and keeps the
 * "number_times" description variable updated. That text is reset to "2" on initialization,
 * taming, battle start and an off-board battle end. After a battle ends, stopUpdating stops
 * OnUpdate from changing the text until the next battle starts.
 */
using System.Threading.Tasks;
using UnityEngine;

public class EchoAttackEffect : AbstractAttackEffect, IBattleEndOutsideOfBoard
{
    private bool stopUpdating = false;
    
    private int GetNumberOfEchoUsageThisBattle()
    {
        var allTurns = AttackOwner.CurrentPlayerState.BattleState.BattleHistory.GetAllTurnsHistory();

        // Starts at 1, so the attack hits once when the history has no Echo moves; e.g. two
        // recorded Echo moves give 3 hits.
        var counter = 1;

        foreach (var turn in allTurns)
        {
            foreach (var move in turn.movesUsed)
            {
                // Counts any move whose effect is an EchoAttackEffect, whichever creature used it.
                if (move.AttackEffect is EchoAttackEffect)
                {
                    counter++;
                }
            }
        }

        return counter;
    }
    
    protected override async Task OnUseAttack()
    {
        var numberOfEchoes = GetNumberOfEchoUsageThisBattle();

        for (var i = 0; i < numberOfEchoes; i++)
        {
            await DamageTarget();
        }
    }

    private void ResetEchoCounter()
    {
        AttackInstance.SetDescriptionVariable("number_times", "2");
    }
    
    protected override Task OnUpdate()
    {
        if (stopUpdating) return Task.CompletedTask;
        // Shows one more than the current count; e.g. two recorded Echo moves give a count of 3
        // and the text "4".
        AttackInstance.SetDescriptionVariable("number_times", (GetNumberOfEchoUsageThisBattle() + 1).ToString());
        return Task.CompletedTask;
    }

    protected override Task OnTameThisCreature(TameContext tameContext)
    {
        ResetEchoCounter();
        return Task.CompletedTask;
    }

    protected override Task OnBattleStart(BattleState battleState)
    {
        ResetEchoCounter();
        stopUpdating = false;
        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        // Set before the reset, so later updates leave the "2" in place until OnBattleStart clears
        // the flag.
        stopUpdating = true;
        ResetEchoCounter();
        return Task.CompletedTask;
    }

    public override void ExtraInitializeLogic()
    {
        ResetEchoCounter();
    }
}
