/*
 * Caps the damage the owner takes at maxDamage and queues a notification whenever it trims a hit.
 * Hits at or above breakPoint pass through unchanged with a break message instead.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ThickHideTalentEffect : AbstractTalentEffect
{
    public int maxDamage = 3;
    public int breakPoint = 30;
    public LocalizedString notificationContent;

    public LocalizedString breakMessage;

    bool needToShowMessage = false;

    protected override Task OnOtherCreaturePlayed(CreatureInstance creature)
    {
        needToShowMessage = false;

        return base.OnOtherCreaturePlayed(creature);
    }

    protected override async Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext.victim == TalentOwner)
        {
            // Hits of 999 or more pass untouched and silently, before the breakpoint check runs.
            if (damageContext.damageValue >= 999)
                return;

            if (damageContext.damageValue >= breakPoint)
            {
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(breakMessage);
                return;
            }

            // With the defaults, 10 damage becomes 3 with a message, 30 passes as 30 with the
            // break message, and 3 or less passes silently.
            if (damageContext.damageValue > maxDamage)
            {
                damageContext.damageValue = maxDamage;

                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
            }
        }
    }

    protected override int GetBeforeReceivedDamageTriggerPriority()
    {
        return -10;
    }
}
