/*
 * Keeps negative tokens off the owning creature in two ways. ModifyThisCreatureTokens strips every
 * negative token from the list it is handed. OnBeforeThisCreatureGainsToken cancels a negative
 * token before it is gained, after showing the shared immunity message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class FortitudeTalentEffect : AbstractTalentEffect
{
    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        tokenInstances.RemoveAll(t => t.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
    }

    protected override async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await CancelTokenGainIfNegative(tokenContext, gainedToken, EffectsAPI,  ConstantsManager.BattleConfig.immuneToTokenMessage);
    }

    /// <summary>
    /// Public and static so other effects can run the same check. For a negative token it fills the
    /// message's token_name variable with the token name plus its icon string, shows the message,
    /// and then sets the cancel flag. Any other token passes through unchanged.
    /// </summary>
    public static async Task CancelTokenGainIfNegative(TokenContext tokenContext, TokenInstance gainedToken, EffectsAPI effectsAPI, LocalizedString message)
    {
        if (gainedToken.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
        {
            SetLocalizedStringVariable(message, "token_name", gainedToken.TokenName + " " + gainedToken.TokenData.TokenStringIcon.GetLocalizedString());
            await effectsAPI.ShowDialogueMessage(message);
            tokenContext.HasBeenCancelled = true;
        }
    }

    protected override int GetTokenModifierPriority()
    {
        return -10;
    }
}
