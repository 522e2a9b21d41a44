/*
 * After the normal attack, sends the target to its discard pile and shows a notice if its
 * DangerLevel is below 7. A target of level 7 or more only gets the failure message.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ForceTargetToRetreatAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;
    public LocalizedString failedMessage;
    
    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();

        // The target may be gone after the base attack, and then nothing more happens.
        if (Target == null) return;
        
        if (Target.DangerLevel >= 7)
        {
            await EffectsAPI.ShowDialogueMessage(failedMessage);
            return;
        }
        
        await EffectsAPI.RetreatToDiscardPile(Target, false);
        
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
