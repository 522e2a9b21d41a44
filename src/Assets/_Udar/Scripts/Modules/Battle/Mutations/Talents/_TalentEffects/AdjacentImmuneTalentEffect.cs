/*
 * Shields creatures adjacent to the talent owner from negative tokens in two ways. Negative
 * entries are filtered out of their computed token list, and new negative tokens are cancelled
 * before they are gained.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class AdjacentImmuneTalentEffect : AbstractTalentEffect
{
    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        // Adjacency is tested on every call, so only creatures next to the owner at that moment
        // lose their negative entries.
        if (EffectsAPI.AreCreaturesAdjacent(creature, TalentOwner))
        {
            tokenInstances.RemoveAll(t => t.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
        }
    }

    protected override async Task OnBeforeOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (EffectsAPI.AreCreaturesAdjacent(tokenContext.target, TalentOwner))
        {
            await FortitudeTalentEffect.CancelTokenGainIfNegative(tokenContext, gainedToken, EffectsAPI, ConstantsManager.BattleConfig.allyImmuneToTokenMessage);
        }
    }

    protected override int GetTokenModifierPriority()
    {
        return -10;
    }
}
