/*
 * Adds a situational token to the owner sized by how far the opposing enemy's DangerLevel exceeds
 * the owner's. For example, enemy 5 against owner 3 gives 2, while an equal or lower level gives
 * none.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnderdogTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenData;

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (EffectsAPI.GetOpposingEnemy(TalentOwner) == null)
            return;

        var dangerLevelDifference = EffectsAPI.GetOpposingEnemy(TalentOwner).DangerLevel - TalentOwner.DangerLevel;

        if (dangerLevelDifference < 1)
            return;

        var secondChanceToken = EffectsAPI.GenerateSituationalToken(TalentOwner, tokenData, dangerLevelDifference);

        tokenInstances.Add(secondChanceToken);
    }
}
