/*
 * When the owner kills a target, refills each of the owner's limited-use attacks that is below its
 * maximum, either fully or by usesToRestore. If any attack changed, it plays the VFX and queues a
 * message for after the current attack sequence.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class RegainLimitedUseOnKillTalentEffect : AbstractTalentEffect
{
    public int usesToRestore = 1;
    
    public bool fullyRestoreUses;
    
    public VfxDataScriptableObject vfx;
    
    public LocalizedString notificationContent;
    
    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        bool wasRestored = false;
        
        foreach (AttackInstance attackInstance in TalentOwner.AttackInstances)
        {
            if (attackInstance.IsLimitedUse && attackInstance.CurrentNumberOfUses < attackInstance.MaxNumberOfUses)
            {
                wasRestored = true;
                // Example: an attack with a maximum of 3 and a current count of 1 becomes 3 when
                // fullyRestoreUses is set; otherwise it becomes 2 with usesToRestore of 1.
                if (fullyRestoreUses)
                {
                    attackInstance.CurrentNumberOfUses = attackInstance.MaxNumberOfUses;
                }
                else
                {
                    attackInstance.CurrentNumberOfUses += usesToRestore;
                }
            }
        }
        
        if(!wasRestored)
        {
            return;
        }
        
        EffectsAPI.PlayVfx(vfx, TalentOwner);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, false);
    }
}
