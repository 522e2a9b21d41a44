/*
 * Copies tokens that the owner's allies gain onto the owner as well, for non-neutral, visible
 * tokens. A message is shown once for each source until end of turn clears the remembered source.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class PeerLearningTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    private IEffectSource latestEffectSource;

    protected override async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (EffectsAPI.AreCreatureAllies(TalentOwner, tokenContext.target) == false)
        {
            return;
        }

        if (gainedToken.TokenType == TokenScriptableObject.TokenTypeEnum.Neutral)
        {
            return;
        }

        if (gainedToken.IsInvisible == true)
        {
            return;
        }

        if (tokenContext.sourceThatAddedOrRemovedTheToken != null)
        {
            // Tokens added by any PeerLearning talent are skipped. This stops two allies with this
            // talent from copying each other's copies back and forth without end.
            TalentInstance talent = tokenContext.sourceThatAddedOrRemovedTheToken as TalentInstance;

            if (talent != null && talent.TalentData.talentEffect is PeerLearningTalentEffect)
            {
                return;
            }
        }

        // The settings are cloned so that the owner's copy does not share a settings object with
        // the ally's token.
        await EffectsAPI.AddToken(TalentOwner, gainedToken.TokenData, gainedToken.Settings.Clone());

        // Only show the message the first time for a given source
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
