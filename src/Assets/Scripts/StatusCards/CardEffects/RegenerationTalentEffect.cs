/*
 * At each end of turn, shows a notification and then heals the owner by 1.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class RegenerationTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    
    protected override async Task OnEndTurn()
    {
        await EffectsAPI.ShowDialogueMessage(notificationContent);
        await EffectsAPI.HealCreature(TalentOwner, 1);
    }
}
