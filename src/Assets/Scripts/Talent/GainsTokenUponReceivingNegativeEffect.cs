/*
 * After the owning creature gains a visible negative token, adds the configured amount of
 * tokenToAdd to it. The notification is shown only if at least one token was actually added.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Udar.SceneManager;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class GainsTokenUponReceivingNegativeEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToAdd;
    public int amount;
    public LocalizedString notificationContent;

    protected override async Task OnAfterThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (gainedToken.TokenType != TokenScriptableObject.TokenTypeEnum.Negative)
        {
            return;
        }

        // Invisible negative tokens do not trigger the talent.
        if (gainedToken.IsInvisible)
        {
            return;
        }

        TokenInstance.TokenSettings tokenConfig = new TokenInstance.TokenSettings();
        tokenConfig.Amount = amount;
        // The returned TokenResult tells whether any token was added; the message depends on it.
        TokenResult tokenResult = await EffectsAPI.AddToken(TalentOwner, tokenToAdd, tokenConfig);

        // Only show if the token was actually added
        if (tokenResult.TokensAdded.Count >= 1)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
