/*
 * When the owner is played, adds usesToRestore to each limited-use attack of the owner's allies
 * that is below its maximum. If anything was restored, it plays the VFX, shows a message and adds
 * a token that disables this talent, so the talent stays active until a placement actually
 * restores a use.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class RefreshLimitedUsesWhenPlacedTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject talentDisabler;
    
    public int usesToRestore = 1;
    
    public VfxDataScriptableObject vfx;
    
    public LocalizedString notificationContent;
    
    protected override async Task OnThisCreaturePlayed()
    {
        bool wasRestored = false;
        
        foreach (var attack in EffectsAPI.GetCreatureAllies(TalentOwner))
        {
            foreach (AttackInstance attackInstance in attack.AttackInstances)
            {
                if (attackInstance.IsLimitedUse && attackInstance.CurrentNumberOfUses < attackInstance.MaxNumberOfUses)
                {
                    // Example: with a maximum of 3, a current count of 1 and usesToRestore of 1,
                    // the count becomes 2.
                    attackInstance.CurrentNumberOfUses += usesToRestore;
                    wasRestored = true;
                }
            }
        }
        
        if(wasRestored)
        {
            EffectsAPI.PlayVfx(vfx, TalentOwner);
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            await DisableTalent();
        }
    }
    
    private async Task DisableTalent()
    {
        TokenResult result = await EffectsAPI.AddToken(TalentOwner, talentDisabler);
        
        // Links the first added token's effect to this talent. If no token was added, or its
        // effect is not a DisableTalentTokenEffect, the exception is logged and the link is not
        // made.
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
