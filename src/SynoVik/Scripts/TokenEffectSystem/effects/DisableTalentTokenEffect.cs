/*
 * Blocks one specific talent. A talent whose UniqueId equals that of talentToDisable gets the
 * token listed as a blocker. A null target or an empty id blocks nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableTalentTokenEffect : AbstractTokenEffect, ITalentBlockerModifier
{
    [HideInInspector]
    public TalentInstance talentToDisable;
    
    void ITalentBlockerModifier.ModifyTalentBlockers(TalentInstance talent, List<IEffectSource> talentBlockers)
    {
        var uniqueId = talentToDisable?.UniqueId;
        
        if (string.IsNullOrEmpty(uniqueId)) return;
        if (talent.UniqueId != uniqueId) return;
        talentBlockers.Add(TokenInstance);
    }
}
