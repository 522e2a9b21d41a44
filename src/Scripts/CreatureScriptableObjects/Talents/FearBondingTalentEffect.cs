/*
 * Whenever an ally of the owner gains a negative token, shows a message and then gives the owner
 * each token in tokensToGain, in list order and with no settings. Neutral and positive tokens, and
 * gains on creatures that are not allies, are ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class FearBondingTalentEffect : AbstractTalentEffect
{
    public List<TokenScriptableObject> tokensToGain = new List<TokenScriptableObject>();
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (!EffectsAPI.AreCreatureAllies(TalentOwner, tokenContext.target))
        {
            return;
        }

        if (gainedToken.TokenType != TokenScriptableObject.TokenTypeEnum.Negative)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        foreach (var token in tokensToGain)
        {
            await EffectsAPI.AddToken(TalentOwner, token, null);
        }
    }
}
