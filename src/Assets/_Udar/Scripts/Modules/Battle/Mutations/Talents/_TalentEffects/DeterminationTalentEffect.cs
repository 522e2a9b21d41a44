/*
 * While the owner's current health equals its max health, its computed tokens gain a situational
 * attack token of 2; one point below max, nothing is added.
 */
using System.Collections.Generic;
using UnityEngine.Localization;

public class DeterminationTalentEffect : AbstractTalentEffect
{
    public int damageBoost = 2;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (TalentOwner.CurrentHealth == TalentOwner.MaxHealth)
        {
            var tokenInstance = EffectsAPI.GenerateSituationalToken(TalentOwner, ConstantsManager.BattleConfig.attackToken, 2);

            tokenInstances.Add(tokenInstance);
        }
    }
    
}
