/*
 * Redirects an attack aimed at a creature adjacent to the talent owner onto the owner itself. It
 * then shows a notification after the owner takes damage. A flag carries the redirect from the
 * before-attack hook to the owner's next after-damage hook, where the message is shown once and
 * the flag is cleared.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ProtectiveInstinctTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    
    private bool needToShowMessage = false;
    
    protected override Task OnThisCreaturePlayed()
    {
        // Clears any flag left from an earlier placement, so a stale redirect can't trigger the
        // message on the first hit after the creature is played.
        needToShowMessage = false;
        return base.OnThisCreaturePlayed();
    }

    protected override async Task OnBeforeOtherCreatureAttacks(CreatureInstance creatureThatIsAttacking,
        DamageContext damageContext)
    {
        Debug.Log($"Talent owner is {TalentOwner} and victim is {damageContext.victim}");
        if (EffectsAPI.AreCreaturesAdjacent(TalentOwner, damageContext.victim))
        {
            Debug.Log("Protective Instinct is active!");
            damageContext.victim = TalentOwner;
            needToShowMessage = true;
        }
        await Task.CompletedTask;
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
