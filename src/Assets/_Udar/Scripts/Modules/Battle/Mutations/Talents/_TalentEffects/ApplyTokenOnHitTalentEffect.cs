/*
 * Applies the configured token to any creature damaged by one of the talent owner's attacks,
 * showing a notification first.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ApplyTokenOnHitTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject token;
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {

        // Damage from sources that are not AttackInstance is ignored. So are hits where the
        // owner's own attack damages the owner.
        if (damageContext.damageSource is AttackInstance attackInstance)
        {
            if (attackInstance.Owner != TalentOwner)
            {
                return;
            }
            
            if (damageContext.victim == TalentOwner)
            {
                return;
            }

            await EffectsAPI.ShowDialogueMessage(notificationContent);

            await EffectsAPI.AddToken(damageContext.victim, token);
        }
    }

}
