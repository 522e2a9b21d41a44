/*
 * After the normal attack, doubles the Amount of each stackable, non-situational negative token on
 * the target. It queues a notification each time an amount actually grows.
 */
using System.Threading.Tasks;

public class DoubleTargetNegativeEffectsAttackEffect : AbstractAttackEffect
{
    public UnityEngine.Localization.LocalizedString notificationContent;
    
    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();

        // The target can be gone after the base attack, and then the token step is skipped.
        if (Target == null) return;
        
        var negativeTokens = Target.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
        foreach (var negativeToken in negativeTokens)
        {
            if(negativeToken.IsSituational || !negativeToken.IsStackable) continue;
            var previousAmount = negativeToken.Amount;
            negativeToken.Amount *= 2;

            // An amount of 0 stays 0 when doubled, so no message is queued for it.
            if (negativeToken.Amount > previousAmount)
            {
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
            }
        }
    }
}
