/*
 * Gives the talent owner a situational attack token of 3 while its current health is 2 or less; at
 * 2 health the list gains it, and at 3 it does not.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class AdrenalineTalentEffect : AbstractTalentEffect
{
    public int damageBoost = 3;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (TalentOwner.CurrentHealth <= 2)
        {
            var tokenInstance = EffectsAPI.GenerateSituationalToken(TalentOwner, ConstantsManager.BattleConfig.attackToken, 3);

            tokenInstances.Add(tokenInstance);
        }
    }
}
