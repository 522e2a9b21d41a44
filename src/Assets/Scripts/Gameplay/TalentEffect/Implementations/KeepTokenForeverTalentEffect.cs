/*
 * Lets one token type stay on the owner between battles, capped at maxAmount in total. The token
 * is forced to stay on retreat, its end-of-battle keep flag is cleared at battle start and set
 * again when a battle ends off the board, and the total is trimmed both then and on retreat. If
 * the talent is lost while there is no player state, every kept token is removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class KeepTokenForeverTalentEffect : AbstractTalentEffect, IBattleEndOutsideOfBoard
{
    public TokenScriptableObject tokenToKeep;
    public int maxAmount = 20;

    /// <summary>
    /// Only tokens whose data matches tokenToKeep are forced to stay; forceStay is never set back
    /// to false for other tokens.
    /// </summary>
    protected override void ModifyThisOwnerTokenForceStayAfterRetreat(TokenInstance token, ref bool forceStay)
    {
        if (token.TokenData == tokenToKeep)
        {
            forceStay = true;
        }
    }

    protected override Task OnBattleStart(BattleState battleState)
    {
        // The keep flag is cleared for the length of the battle and set again only by the
        // off-board battle-end hook.
        GetTokensToChange().ForEach(token => token.StayAfterBattleEnd = false);

        return Task.CompletedTask;
    }



    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        // A talent with no owner has no tokens to mark, so the hook exits early.
        if (TalentOwner == null)
        {
            return Task.CompletedTask;
        }
        
        GetTokensToChange().ForEach(token => token.StayAfterBattleEnd = true);

        EnsureMaxTokenAmountToKeep();

        return Task.CompletedTask;
    }

    protected override Task OnBeforeRetreatThisCreature()
    {
        EnsureMaxTokenAmountToKeep();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only one token instance is trimmed: the first one holding more than the excess. Example:
    /// maxAmount 20 with two instances of 15 and 10 gives excess 5, and the 15 drops to 10. If no
    /// single instance holds more than the excess, nothing is trimmed.
    /// </summary>
    private void EnsureMaxTokenAmountToKeep()
    {
        int totalAmount = GetTokensToChange().Sum(token => token.Amount);

        if (totalAmount > maxAmount)
        {
            int excess = totalAmount - maxAmount;

            TokenInstance tokenToDecrement = GetTokensToChange().FirstOrDefault(token => token.Amount > excess);

            if (tokenToDecrement != null)
            {
                tokenToDecrement.Amount -= excess;

                // If the token amount becomes 0 or less, remove it
                if (tokenToDecrement.Amount <= 0)
                {
                    TalentOwner.TokenInstances.Remove(tokenToDecrement);
                }
            }
        }
    }

    private List<TokenInstance> GetTokensToChange()
    {
        return TalentOwner.TokenInstances.FindAll(token => token.TokenData == tokenToKeep);
    }

    protected override Task OnLoseThisAbility()
    {
        // In case we lose the talent during battle
        if (TalentOwnerPlayerState == null)
        {
            foreach (TokenInstance token in GetTokensToChange())
            {
                TalentOwner.ForceRemoveTokenInstance(token);
            }
        }
        return Task.CompletedTask;
    }


}
