/*
 * Puts the owner to sleep with a token the first time it is placed. When the sleep token is later
 * removed, it deals damageOnWakeUp to every enemy and then raises that damage by one for the next
 * wake-up. The current damage is written into the talent description on each update, and it is
 * shown in bold once it exceeds the field's default of 5.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class SlumberingTalentEffect : AbstractTalentEffect
{
    
    public TokenScriptableObject token;
    
    public VfxDataScriptableObject vfx;
    
    public bool applyTokenToTargetAllies;
    
    public int damageOnWakeUp = 5;
    
    public LocalizedString notificationContent;
    
    [SerializeField]
    private bool shouldFallAsleep = true;

    public bool applyTokenWhenPlaced = true;
    
    protected override async Task OnThisCreaturePlayed()
    {
        if (!shouldFallAsleep)
        {
            return;
        }
        
        await EffectsAPI.AddToken(TalentOwner, token);
        // Cleared after the first placement, so replaying the creature doesn't add the token
        // again.
        shouldFallAsleep = false;
    }
    
    protected override async Task OnAfterThisCreatureLosesToken(TokenContext tokenContext)
    {
        bool wasSleepTokenRemoved = false;
        
        foreach (var tokenInstance in tokenContext.tokenResult.TokensRemoved)
        {
            if (tokenInstance.TokenData == ConstantsManager.BattleConfig.sleepToken)
            {
                wasSleepTokenRemoved = true;
                break;
            }
        }
        
        if (wasSleepTokenRemoved)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            EffectsAPI.PlayVfx(vfx, TalentOwner);

            List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);
            foreach (var enemy in enemies)
            {
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, damageOnWakeUp);
            }
                
            // Example: the first wake-up deals 5 damage to each enemy, and the next deals 6.
            damageOnWakeUp++;
        }
    }

    protected override Task OnUpdate()
    {
        // Compares against the field's default of 5, so only a raised value is shown in bold.
        if (damageOnWakeUp > 5)
        {
            TalentInstance.SetDescriptionVariable("damage_number", $"<b>{damageOnWakeUp.ToString()}</b>");
        }
        else
        {
            TalentInstance.SetDescriptionVariable("damage_number", damageOnWakeUp.ToString());
        }

        return Task.CompletedTask;
    }
}
