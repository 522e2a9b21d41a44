/*
 * Raises this attack's damage by the total stack count of one chosen token on the victim, just
 * before the damage lands, and queues a notification.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class AdditionalDamageForEachTokenTheTargetHas : AbstractAttackEffect
{
    public TokenScriptableObject tokenToCheckForAdditionalDamage;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Damage from any other source is left alone.
        if (damageContext.damageSource != AttackInstance) return;

        // Sums Amount over every matching token instance; instances holding 2 and 3 stacks add 5
        // damage.
        int stacks = damageContext.victim.TokenInstances
            .Where(x => x.TokenData == tokenToCheckForAdditionalDamage)
            .Aggregate(0, (acc, token) => acc + token.Amount);

        // With zero stacks there is no bonus and no message.
        if (stacks > 0)
        {
            damageContext.damageValue += stacks;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }
}
