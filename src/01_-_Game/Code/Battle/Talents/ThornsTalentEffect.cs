using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ThornsTalentEffect : AbstractTalentEffect
{
    public int damageAmount = 1;
    public LocalizedString notificationContent;

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)

    {
        await ApplyEffect(damageContext);
    }

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await ApplyEffect(coupDeGrace);
    }

    private async Task ApplyEffect(DamageContext damageContext)
    {
        var attackInstance = damageContext.damageSource as AttackInstance;

        //If the damage source was not an attack or the Owner, return;
        if (attackInstance == null || //The damage source was not an attack
            damageContext.damageSource.TryGetSourceCreature() == TalentOwner) //The owner damaged itself somehow
            return;

        await EffectsAPI.DamageCreatureWithoutAttackAnimation(damageContext.damageSource.TryGetSourceCreature(), damageAmount);

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
