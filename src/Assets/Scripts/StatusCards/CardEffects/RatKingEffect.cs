/*
 * Gives each allied creature of danger level 1 an extra situational token, with the configured
 * amount, whenever that creature's token list is built.
 */
using System.Collections.Generic;

public class RatKingEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenData;
    public int amount = 1;
    
    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        // The ally list is fetched fresh on every call, so it reflects the board as it is at that
        // moment.
        List<CreatureInstance> creatureAllies = EffectsAPI.GetCreatureAllies(TalentOwner);
        
        if (creature.DangerLevel == 1 &&
            creatureAllies.Contains(creature))
        {
            if (creature == null) return;
            TokenInstance token = EffectsAPI.GenerateSituationalToken(creature, tokenData, amount);
            tokenInstances.Add(token);
        }
    }
}
