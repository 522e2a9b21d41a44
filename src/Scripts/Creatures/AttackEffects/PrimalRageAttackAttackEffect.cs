/*
 * Removes the owner's negative tokens and deals damage to every enemy equal to the total amount
 * removed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class PrimalRageAttackAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        await PlayStatusAttackAnimation(true);
        var negativeTokens = AttackOwner.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
        int numberOfRemovedTokens = 0;
        foreach (var token in negativeTokens)
        {
            // Removal is done by token data. A second instance of the same data may already be
            // gone, in which case a null result counts as 0.
            var result = await EffectsAPI.RemoveTokenScriptableObject(AttackOwner, token.TokenData);
            numberOfRemovedTokens += result?.AmountOfTokensRemoved ?? 0;
        }

        // For example, removing 2 and 1 gives 3 damage to each enemy. A total of 0 deals no
        // damage.
        if (numberOfRemovedTokens > 0)
        {
            foreach (var enemy in enemies)
            {
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, numberOfRemovedTokens);
            }
        }

    }
}
