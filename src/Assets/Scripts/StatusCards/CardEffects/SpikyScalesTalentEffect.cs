/*
 * Deals damage back to a creature that hits the owner with an attack, equal to the owner's total
 * armor, on both surviving and lethal hits, then shows a message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class SpikyScalesTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    
    private int damageAmount;

    protected override Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // Counts armor before the hit, so armor that the hit strips still counts toward the return
        // damage.
        UpdateDamageAmount();
        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await ApplyEffect(damageContext);
    }

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await ApplyEffect(coupDeGrace);
    }
    
    private void UpdateDamageAmount()
    {
        IEnumerable<TokenInstance> armorTokens = TalentOwner.TokenInstances
            .Where(token => token.TokenData == ConstantsManager.BattleConfig.armorToken);

        // Example: armor tokens of 2 and 3 give a return damage of 5.
        damageAmount = armorTokens.Aggregate(0, (totalArmor, armorToken) => totalArmor + armorToken.Amount);
    }

    private async Task ApplyEffect(DamageContext damageContext)
    {
        // Only attack damage qualifies; self-inflicted hits and a zero armor total are ignored.
        if (!(damageContext.damageSource is AttackInstance))
        {
            return;
        }

        if (damageContext.damageSource.TryGetSourceCreature() == TalentOwner)
        {
            return;
        }

        if (damageAmount == 0)
        {
            return;
        }
        
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(
            damageContext.damageSource.TryGetSourceCreature(), damageAmount);
        
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
