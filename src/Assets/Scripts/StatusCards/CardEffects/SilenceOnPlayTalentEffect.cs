/*
 * On placement, strips attack, sturdy and speed tokens that are not situational from every enemy
 * of the owner. The VFX and message play only if at least one token was actually removed.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class SilenceOnPlayTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    
    public LocalizedString notificationContent;
    
    private bool needToShowMessage = false;
    
    protected override async Task OnThisCreaturePlayed()
    {
        needToShowMessage = false;
        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        foreach (var enemy in enemies)
        {
            List<TokenInstance> tokens = enemy.TokenInstances.FindAll(token =>
                token.TokenData == ConstantsManager.BattleConfig.attackToken ||
                token.TokenData == ConstantsManager.BattleConfig.sturdyToken ||
                token.TokenData == ConstantsManager.BattleConfig.speedToken);

            foreach (var token in tokens)
            {
                // Situational tokens, such as those that RatKingEffect and ResilienceTalentEffect
                // add while token lists are built, are left alone.
                if (!token.IsSituational)
                {
                    TokenResult result = await EffectsAPI.RemoveTokenScriptableObject(enemy, token.TokenData);
                    // Removal goes by token data, and only a positive removed count turns the
                    // message on.
                    if (result.AmountOfTokensRemoved > 0)
                    {
                        needToShowMessage = true;
                    }
                }
            }
        }
        
        if (!needToShowMessage)
        {
            return;
        }
        
        EffectsAPI.PlayVfx(vfx, TalentOwner);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
