/*
 * Multiplies damage dealt by this attack instance by factor when the checked creature holds
 * tokenToCheck, and queues notificationContent.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class MultiplyDamageIfTargetHasTokenAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject tokenToCheck;
    public bool checkTokenOnAttackOwnerInsteadOfTaret;
    public LocalizedString notificationContent;
    public int factor = 3;
    protected override async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Damage from any other source passes through unchanged.
        if (damageContext.damageSource != AttackInstance)
        {
            return;
        }
        // In owner mode the owner's tokens decide the result. Otherwise each damaged creature is
        // checked separately.
        if (checkTokenOnAttackOwnerInsteadOfTaret)
        {
            if (HasTargetToken(AttackOwner))
            {
                // With the default factor of 3, a hit of 4 becomes 12.
                damageContext.damageValue *= factor;
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, false);
            }

        }
        else if (HasTargetToken(damageContext.victim))
        {
            damageContext.damageValue *= factor;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, false);
        }
    }

    bool HasTargetToken(CreatureInstance target)
    {
        return EffectsAPI.HasToken(target, tokenToCheck);
    }
}
