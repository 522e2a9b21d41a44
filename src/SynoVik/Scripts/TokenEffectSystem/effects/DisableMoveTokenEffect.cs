/*
 * Blocks selection of one specific attack. A checked attack whose UniqueId equals that of
 * moveToDisable gets the token added as a blocker. A null moveToDisable or an empty id blocks
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableMoveTokenEffect : AbstractTokenEffect, IAttackSelectionBlockerModifier
{
    [HideInInspector]
    public AttackInstance moveToDisable;
    
    void IAttackSelectionBlockerModifier.ModifyAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
        var uniqueId = moveToDisable?.UniqueId;
        
        if (string.IsNullOrEmpty(uniqueId)) return;
        if (attack.UniqueId != uniqueId) return;
        attackSelectionBlockers.Add(TokenInstance);
    }
}
