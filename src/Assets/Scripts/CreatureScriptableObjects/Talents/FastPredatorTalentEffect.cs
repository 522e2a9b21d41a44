/*
 * On each update, sums the amounts of the owner's tokenToFind tokens. While that sum is at least
 * 1, a situational tokenToApply token of the same amount is added to the owner's token list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class FastPredatorTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToFind;
    public TokenScriptableObject tokenToApply;

    int numberOfTargetTokens = 0;

    protected override Task OnUpdate()
    {
        numberOfTargetTokens = 0;
        foreach (TokenInstance token in TalentOwner.TokenInstances.FindAll(x => x.TokenData == tokenToFind))
        {
            numberOfTargetTokens += token.Amount;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the count cached by the last OnUpdate rather than recounting here.
    /// </summary>
    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (numberOfTargetTokens < 1)
        {
            return;
        }

        var tokenToAdd = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenToApply, numberOfTargetTokens);
        tokenInstances.Add(tokenToAdd);
    }
}
