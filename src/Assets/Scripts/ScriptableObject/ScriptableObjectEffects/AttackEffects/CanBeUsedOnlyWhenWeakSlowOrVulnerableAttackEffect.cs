/*
 * Lets its own attack be chosen only while the owner carries a weak, slow or vulnerable token from
 * the battle config. Otherwise it adds the attack itself to the selection blockers.
 */
using System.Collections.Generic;


public class CanBeUsedOnlyWhenWeakSlowOrVulnerableAttackEffect : AbstractAttackEffect
{
    protected override void ModifyThisOwnerAttackSelectionBlockers(
        AttackInstance attack,
        List<IEffectSource> attackSelectionBlockers
    )
    {
        if (this.AttackInstance != attack)
            return;

        foreach (TokenInstance token in AttackOwner.TokenInstances)
        {
            if (
                token.TokenData == ConstantsManager.BattleConfig.weakToken
                || token.TokenData == ConstantsManager.BattleConfig.slowToken
                || token.TokenData == ConstantsManager.BattleConfig.vulnerableToken
            )
            {
                // One matching token is enough to leave the attack unblocked.
                return;
            }
        }

        attackSelectionBlockers.Add(this.AttackInstance);
    }
}
