/*
 * When the owner gains a negative token, gives a copy of it to the opposing enemy and shows a
 * notification; nothing happens when there is no opposing enemy.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class ResentfulTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    
    protected override async Task OnAfterThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (gainedToken.TokenType != TokenScriptableObject.TokenTypeEnum.Negative)
        {
            return;
        }

        CreatureInstance opposingEnemy = EffectsAPI.GetOpposingEnemy(TalentOwner);
        if (opposingEnemy == null)
        {
            return;
        }
        
        // prevent an infinite loop in cases where talent owner has 2x Resentful talents
        if (tokenContext.sourceThatAddedOrRemovedTheToken is TalentInstance tokenSourceTalent &&
            tokenSourceTalent.TalentEffect is ResentfulTalentEffect)
        {
            return;
        }

        // Clones the settings so the copy and the original don't share one settings object.
        await EffectsAPI.AddToken(opposingEnemy, gainedToken.TokenData, gainedToken.Settings.Clone());

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
