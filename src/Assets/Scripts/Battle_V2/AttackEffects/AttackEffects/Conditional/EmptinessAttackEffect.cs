/*
 * Damages each enemy and then removes every positive token type it carries. It queues a
 * notification for each removal that took effect.
 */
using System.Threading.Tasks;
using UnityEngine;

public class EmptinessAttackEffect : AbstractAttackEffect, IReceiveDamageTrigger
{
    public UnityEngine.Localization.LocalizedString notificationContent;
    
    protected override async Task OnUseAttack()
    {
        var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);

        foreach (var enemy in enemies)
        {
            // Uses AttackInstance.AttackDamage directly, not GetDamage() as other effects here do.
            await DamageSpecificCreature(enemy, AttackInstance.AttackDamage);
            
            var enemyPositiveTokens = enemy.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Positive);
            
            foreach (var tokenInstance in enemyPositiveTokens)
            {
                // The positive tokens were collected before any removal began, so the loop works
                // on that earlier list.
                var result = (await EffectsAPI.RemoveTokenScriptableObject(enemy, tokenInstance.TokenData));

                if(result.AmountOfTokensRemoved > 0)
                {
                    await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
                }
            }
        }

    }
    
}
