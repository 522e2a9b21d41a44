/*
 * At each end of turn, shows a message and then deals damageAmount to the owner without an attack
 * animation.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class StarvingTalentEffect : AbstractTalentEffect
{
    public int damageAmount = 1;
    
    public LocalizedString notificationContent;
    
    protected override async Task OnEndTurn()
    {
        await EffectsAPI.ShowDialogueMessage(notificationContent);
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(TalentOwner, damageAmount);
    }
}
