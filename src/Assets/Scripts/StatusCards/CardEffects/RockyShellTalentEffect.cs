/*
 * Lets the owner survive one otherwise lethal hit. Before damage lands, a hit that would use up
 * all of the owner's health plus armor is cut to one less than that total. After the damage lands,
 * a message is shown and the talent disables itself with a token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;
using UnityEngine;

public class RockyShellTalentEffect : AbstractTalentEffect
{
    public LocalizedString endureHitMessage;
    
    public TokenScriptableObject talentDisabler;

    private DamageContext modifiedDamageContext;
    protected override async Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // Reset on every hit, so an older modified context can't match a later hit.
        modifiedDamageContext = null;
        if (damageContext.victim == TalentOwner)
        {
            int healthAndArmor = TalentOwner.CurrentHealth + GetArmorAmount();
            // At a total of 1 or less, the cut would make the damage 0 or negative, so the hit
            // passes through unchanged.
            if(healthAndArmor <= 1)
            {
                return;
            }
            
            if(damageContext.damageValue >= healthAndArmor)
            {
                // Example: health 3 and armor 2 give a total of 5, so a hit of 8 becomes 4.
                damageContext.damageValue = healthAndArmor - 1;
                modifiedDamageContext = damageContext;
            }
        }
        
        await Task.CompletedTask;
    }
    
    private int GetArmorAmount()
    {
        return TalentOwner.TokenInstances
            .Where(t => t.TokenData == ConstantsManager.BattleConfig.armorToken)
            .Sum(t => t.Amount);
    }
    
    protected override int GetBeforeReceivedDamageTriggerPriority()
    {
        return -30;
    }
    
    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // Reacts only to the same context object that this talent shortened.
        if (damageContext == null || damageContext != modifiedDamageContext)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(endureHitMessage);
        await DisableTalent();
    }
    
    private async Task DisableTalent()
    {
        TokenResult result = await EffectsAPI.AddToken(TalentOwner, talentDisabler);
        
        try
        {
            ((DisableTalentTokenEffect)result.TokensAdded[0].TokenEffect).talentToDisable = this.TalentInstance;
        }
        catch (Exception e)
        {
            Debug.LogError($"Error disabling talent: {e}");
        }
    }
}
