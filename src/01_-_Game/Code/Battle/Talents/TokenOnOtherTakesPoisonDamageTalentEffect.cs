using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenOnOtherTakesPoisonDamageTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToApply;
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        await ApplyTokenBasedOnPoison(damageContext);
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await ApplyTokenBasedOnPoison(damageContext);
    }

    private async Task ApplyTokenBasedOnPoison(DamageContext damageContext)
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        //Retrieve the damage source
        if (damageContext.damageSource is TokenInstance && //The attack comes from a token
            ((TokenInstance)damageContext.damageSource).TokenEffect is PoisonTokenEffect) //The token that triggered the attack is the poison token
        {
            tokenSettings.Amount = damageContext.damageValue;

            //Add token to owner
            await EffectsAPI.AddToken(TalentOwner, tokenToApply, tokenSettings);

            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
