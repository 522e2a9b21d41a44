/*
 * Performs the normal attack once, or numberOfHits times if the target's Speed is exactly 0. After
 * a repeated attack, it queues notifiationContent to show once the current attack sequence ends.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class HitsExtraTimesIfTargetHasZeroSpeedAttackEffect : AbstractAttackEffect
{
    public int numberOfHits = 3;
    public LocalizedString notifiationContent;
    protected override async Task OnUseAttack()
    {
        if (Target.Speed != 0)
        {
            await base.OnUseAttack();
            return;
        }
        
        // With the default numberOfHits of 3, a target with zero speed takes three full base
        // attacks.
        for (int i = 0; i < numberOfHits; i++)
        {
            await base.OnUseAttack();
        }
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notifiationContent, false);
    }
}
