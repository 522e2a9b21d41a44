/*
 * Grants the owner a situational token of the configured amount while it carries any negative
 * token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class AlwaysHasTokenAsLongAsItHasNegativeEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToAdd;
    public int amount = 1;
    /// <summary>
    /// OnUpdate caches this value and ModifyThisCreatureTokens reads it, so the bonus follows the
    /// token state seen at the last update, not at the moment tokens are built.
    /// </summary>
    bool hasNegativeEffect;
    protected override Task OnUpdate()
    {
        hasNegativeEffect = false;
        foreach (TokenInstance instance in TalentOwner.TokenInstances)
        {
            if (instance.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
            {
                hasNegativeEffect = true;
                break;
            }
        }

        return Task.CompletedTask;
    }

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (!hasNegativeEffect)
        {
            return;
        }
        TokenInstance token = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenToAdd, amount);

        tokenInstances.Add(token);
    }

}
