/*
 * Adds a situational tokenData token of tokenAmount to the owner's token list once for every ally
 * whose creature data matches creatureData.
 */
using UnityEngine;


public class TimelessTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    public TokenScriptableObject tokenData;
    public int tokenAmount = 10;

    public CreatureScriptableObject creatureData;

    protected override void ModifyThisCreatureTokens(ref System.Collections.Generic.List<TokenInstance> tokenInstances)
    {
        var timelessToken = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenData, tokenAmount);

        // The same token instance is added on each match, so two matching allies put it in the
        // list twice, and no match adds nothing.
        foreach (var ally in EffectsAPI.GetCreatureAllies(TalentOwner))
        {
            if (ally.CreatureData == creatureData)
            {
                tokenInstances.Add(timelessToken);
            }
        }
    }
}
