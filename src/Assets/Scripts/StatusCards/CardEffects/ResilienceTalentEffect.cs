/*
 * Adds a freshly generated situational token of tokenData, with the given amount, to the owner's
 * token list each time that list is built.
 */
using System.Collections.Generic;

public class ResilienceTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenData;
    public int amount = 1;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        TokenInstance token = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenData, amount);
        tokenInstances.Add(token);
    }
}
