/*
 * At every end of turn, gives the owner a speed token of speedBonus, 2 by default, then shows a
 * notification.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TurboTalentEffect : AbstractTalentEffect
{
    public int speedBonus = 2;
    public LocalizedString notificationContent;

    protected override async Task OnEndTurn()
    {
        await EffectsAPI.AddSpeedToken(TalentOwner, speedBonus);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
