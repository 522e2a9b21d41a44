/*
 * Adds tokenToGive at tokenAmount to a creature's computed tokens when that list already holds
 * tokenToCheck. It applies only to the owner's allies unless onlyGiveToAllies is cleared.
 */
using System.Collections.Generic;

public class BoostCreaturesWithTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToCheck;
    public int tokenAmount = 1;
    public TokenScriptableObject tokenToGive;

    public bool onlyGiveToAllies = true;

    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        if (onlyGiveToAllies && !EffectsAPI.AreCreatureAllies(creature, TalentOwner))
        {
            return;
        }
        // Only entries already in the list are checked, so the result depends on what earlier
        // modifiers added.
        if (tokenInstances.Exists(x => x.TokenData == tokenToCheck))
        {
            tokenInstances.Add(EffectsAPI.GenerateSituationalToken(creature, tokenToGive, tokenAmount));
        }
    }
}
