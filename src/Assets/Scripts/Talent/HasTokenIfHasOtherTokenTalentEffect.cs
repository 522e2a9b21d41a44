/*
 * Gives the owning creature a situational token while it holds tokenToDetect. OnUpdate stores the
 * check in applyToken. ModifyThisCreatureTokens adds the generated token only when that flag is
 * set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class HasTokenIfHasOtherTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToDetect;
    public TokenScriptableObject tokenData;
    private bool applyToken;
    public int amount = 1;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        TokenInstance token = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenData, amount);

        if(!applyToken)
        {
            return;
        }

        tokenInstances.Add(token);
        
    }

    protected override Task OnUpdate()
    {
        
        // The owner is checked for its own token, and the answer is refreshed on every update.
        if(EffectsAPI.HasToken(TalentOwner, tokenToDetect)) 
        {
            applyToken = true;
        }
        else
        {
            applyToken = false;
        }

        return Task.CompletedTask;
    }
        
}
