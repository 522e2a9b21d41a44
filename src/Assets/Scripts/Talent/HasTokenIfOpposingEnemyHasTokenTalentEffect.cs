/*
 * Gives the owning creature a situational token while the enemy opposite it holds tokenToDetect.
 * OnUpdate caches the answer, and ModifyThisCreatureTokens adds the token from that cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class HasTokenIfOpposingEnemyHasTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToDetect;
    public TokenScriptableObject tokenData;
    private bool opposingEnemyHasToken;
    public int amount = 1;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (!opposingEnemyHasToken)
        {
            return;
        }

        TokenInstance token = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenData, amount);
        tokenInstances.Add(token);
    }

    protected override Task OnUpdate()
    {
        CreatureInstance opposingEnemy = EffectsAPI.GetOpposingEnemy(TalentOwner);
        // With no opposing enemy the flag is false, and HasToken is not called with null.
        opposingEnemyHasToken = opposingEnemy != null && EffectsAPI.HasToken(opposingEnemy, tokenToDetect);
        return Task.CompletedTask;
    }
}
