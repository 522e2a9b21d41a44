/*
 * On placement, heals the owner by selfHealAmount and shows a message; at full health, neither
 * happens.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class SelfHealWhenPlacedEffect : AbstractTalentEffect
{
    public int selfHealAmount = 1;

    public LocalizedString notificationContent;
    
    protected override async Task OnThisCreaturePlayed()
    {
        if (TalentOwner.CurrentHealth == TalentOwner.MaxHealth)
        {
            return;
        }
        
        await EffectsAPI.HealCreature(TalentOwner, selfHealAmount);

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
