/*
 * Gives the owner a speed token whenever an ally other than itself actually recovers HP from a
 * heal.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class PositiveFeedbackTalentEffect : AbstractTalentEffect
{
    public int speedBoost = 1;
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsHealed(HealContext healContext)
    {
        if (healContext.target == TalentOwner)
        {
            return;
        }

        // A heal with no recovered value, or one that restored nothing because the target was at
        // full HP, is ignored.
        if (healContext.recoveredHpAfterHeal == null || healContext.recoveredHpAfterHeal <= 0)
        {
            return;
        }

        if (EffectsAPI.AreCreatureAllies(TalentOwner, healContext.target))
        {
            // Adds speedBoost each time, so several heals in one turn stack up.
            await EffectsAPI.AddSpeedToken(TalentOwner, speedBoost);

            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
