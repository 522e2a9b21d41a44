/*
 * Keeps its own attack from finishing a target. When the hit would leave the victim at 0 or less,
 * damage is cut to leave exactly 1 health, so 3 health and 5 damage becomes 2. A notice is then
 * shown.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ControlledKickAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext.damageSource != this.AttackInstance)
            return;
        if (damageContext.victim.CurrentHealth <= damageContext.damageValue)
        {
            damageContext.damageValue = damageContext.victim.CurrentHealth - 1;
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
