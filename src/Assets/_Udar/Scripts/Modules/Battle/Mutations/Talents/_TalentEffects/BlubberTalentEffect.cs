/*
 * Cancels any hit on the owner smaller than minDamage by setting it to 0, and shows a notification
 * after the damage resolves.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class BlubberTalentEffect : AbstractTalentEffect
{
    public int minDamage = 3;
    public LocalizedString notificationContent;

    /// <summary>
    /// Set in the before-damage hook and cleared after the message in the after-damage hook. With
    /// minDamage 3, a 2-damage hit sets it and a 3-damage hit does not.
    /// </summary>
    private bool needToShowMessage;

    protected override Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext.victim == TalentOwner && damageContext.damageValue < minDamage)
        {
            damageContext.damageValue = 0;
            needToShowMessage = true;
        }

        return base.OnBeforeThisCreatureGetsDamaged(damageContext);
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        if (needToShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            needToShowMessage = false;
        }
    }
}
