/*
 * At end of turn, before the countdown, damages the owner if it is on the board. Amount can then
 * be decreased, and the token is removed once Amount reaches zero.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class PoisonTokenEffect : AbstractTokenEffect
{
    public int damage = 1;
    public bool isDamageBasedOnAmount = true;
    public bool decrementAmountAtTheEndOfTheTurn = true;

    protected override async Task OnEndTurnBeforeTurnDecrease()
    {
        if (!TokenOwner.CurrentPlayerState.IsCreatureOnTheBoard(TokenOwner))
            return;

        // Waits 500 ms on the Update loop before the damage is applied.
        await UniTask.Delay(500, false, PlayerLoopTiming.Update);

        if (isDamageBasedOnAmount)
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(TokenOwner, TokenInstance.Amount);
        else
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(TokenOwner, damage);

        // With Amount 3 and both flags on, the token deals 3, then 2, then 1 over three turns and
        // is then removed.
        if (decrementAmountAtTheEndOfTheTurn)
            TokenInstance.Amount--;

        if (TokenInstance.Amount <= 0)
        {
            await EffectsAPI.RemoveTokenInstance(TokenOwner, TokenInstance);
        }
    }

    /// <summary>
    /// Returns -10, below the base class default of 0.
    /// </summary>
    protected override int GetEndTurnPriority()
    {
        return -10;
    }
}
