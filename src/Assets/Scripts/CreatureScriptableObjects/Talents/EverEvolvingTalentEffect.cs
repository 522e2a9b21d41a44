/*
 * Copies onto the owner each positive token that another, non-allied creature gains, using the
 * same token data and a clone of its settings. The dialogue message is shown once per run of gains
 * from the same source, and the remembered source is cleared at turn end.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class EverEvolvingTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    /// <summary>
    /// Source of the last copied gain; when one source hands out several tokens in a row, the
    /// message is shown only once.
    /// </summary>
    IEffectSource latestEffectSource = null;

    protected override async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        // Gains by allies or by the owner itself are not copied.
        if (EffectsAPI.AreCreatureAllies(TalentOwner, tokenContext.target) || tokenContext.target == TalentOwner)
        {
            return;
        }

        if (gainedToken.TokenType == TokenScriptableObject.TokenTypeEnum.Neutral || gainedToken.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
        {
            return;
        }

        if (gainedToken.IsInvisible)
        {
            return;
        }

        // Tokens added by a talent of this kind are ignored, so two such talents cannot copy each
        // other's tokens back and forth forever.
        if (tokenContext.sourceThatAddedOrRemovedTheToken != null && tokenContext.sourceThatAddedOrRemovedTheToken is TalentInstance talentSource && talentSource.TalentData.talentEffect is EverEvolvingTalentEffect)
        {
            return;
        }

        TokenResult tokenResult = await EffectsAPI.AddToken(TalentOwner, gainedToken.TokenData, gainedToken.Settings.Clone());

        if (latestEffectSource == null || latestEffectSource != tokenContext.sourceThatAddedOrRemovedTheToken)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        latestEffectSource = tokenContext.sourceThatAddedOrRemovedTheToken;
    }

    protected override Task OnEndTurn()
    {
        latestEffectSource = null;
        return Task.CompletedTask;
    }
}
