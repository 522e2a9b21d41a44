/*
 * Reacts when a creature that isn't an ally of the owner gains a negative token. The owner then
 * gains each token in tokensToGain with the same amount, limited to numberOfTurns turns when
 * LimitedTurns is set, and a message is queued for after the current attack sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class SadisticTalentEffect : AbstractTalentEffect
{
    public bool LimitedTurns;
    
    public List<TokenScriptableObject> tokensToGain = new List<TokenScriptableObject>();
    
    public int numberOfTurns = 1;

    public LocalizedString notificationContent;
    
    protected override async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (EffectsAPI.AreCreatureAllies(TalentOwner, tokenContext.target))
        {
            return;
        }

        if (gainedToken.TokenType != TokenScriptableObject.TokenTypeEnum.Negative)
        {
            return;
        }

        // One settings object is built here and passed to every AddToken call below.
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        
        if (LimitedTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = gainedToken.Amount;

        foreach (var token in tokensToGain)
        {
            await EffectsAPI.AddToken(TalentOwner, token, tokenSettings);
        }

        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }
}
