/*
 * Gives the creature opposing the owner a situational token of the configured type and amount
 * whenever that creature's token list is built. Because the token is created during the modifier
 * pass and is not stored, it goes away as soon as the creatures are no longer opposite each other.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpposingEnemyApplyTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToApply;
    public int amount = 1;

    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        CreatureInstance opposingCreature = BattleState.GetOpposingCreature(TalentOwner);

        // Creatures other than the one opposite the owner are left unchanged, and so is every
        // creature when no creature is opposite.
        if (opposingCreature == null || creature != opposingCreature)
        {
            return;
        }

        TokenInstance newTokenInstance = EffectsAPI.GenerateSituationalToken(creature, tokenToApply, amount);

        tokenInstances.Add(newTokenInstance);
    }
}
