/*
 * When the owner loses its sleep token, shows a message, plays the VFX, heals the owner by
 * healAmount and strips every negative token type from the owner.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class RestfulSleepTalentEffect : AbstractTalentEffect
{
    public int healAmount = 5;
    
    public VfxDataScriptableObject vfx;
    
    public LocalizedString notificationContent;

    protected override async Task OnAfterThisCreatureLosesToken(TokenContext tokenContext)
    {
        bool wasSleepTokenRemoved = false;
        
        // Ignores removals attributed to this talent, so if the token removals below carry that
        // source, they won't start the hook again.
        if (tokenContext.sourceThatAddedOrRemovedTheToken == this.TalentInstance)
        {
            return;
        }
        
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
            await EffectsAPI.HealCreature(TalentOwner, healAmount);
            
            // FindAll copies the matching tokens first, so removals don't alter the list being
            // looped over; each removal goes by token data.
            List<TokenInstance> negativeTokens = TalentOwner.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
            foreach (var token in negativeTokens)
            {
                await EffectsAPI.RemoveTokenScriptableObject(TalentOwner, token.TokenData);
            }
        }
    }
}
