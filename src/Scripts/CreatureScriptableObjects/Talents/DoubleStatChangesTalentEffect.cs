/*
 * Doubles the six basic stat tokens (attack, weak, sturdy, vulnerable, speed, slow) when the owner
 * gains them, and shows a message before each such gain. Only visible, stackable tokens from that
 * list qualify.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DoubleStatChangesTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    /// <summary>
    /// This hook only announces; the amount is doubled separately in ModifyThisOwnerTokenAmount
    /// using the same test.
    /// </summary>
    protected override async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (ShouldBeDoubled(gainedToken.TokenData))
        {
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }


    private bool ShouldBeDoubled(TokenScriptableObject token)
    {
        if (token.IsInvisible)
        {
            return false;
        }

        if (!token.IsStackable)
        {
            return false;
        }

        // The list is rebuilt from the battle config on every call.
        List<TokenScriptableObject> validTokens = new List<TokenScriptableObject>()
        {
            ConstantsManager.BattleConfig.attackToken,
            ConstantsManager.BattleConfig.weakToken,
            ConstantsManager.BattleConfig.sturdyToken,
            ConstantsManager.BattleConfig.vulnerableToken,
            ConstantsManager.BattleConfig.speedToken,
            ConstantsManager.BattleConfig.slowToken
        };

        if (!validTokens.Contains(token))
        {
            return false;
        }

        return true;
    }

    protected override void ModifyThisOwnerTokenAmount(TokenInstance token, ref int amount)
    {
        if (ShouldBeDoubled(token.TokenData))
        {
            // Example: a gain of 2 attack tokens becomes 4.
            amount *= 2;
        }
    }
}
