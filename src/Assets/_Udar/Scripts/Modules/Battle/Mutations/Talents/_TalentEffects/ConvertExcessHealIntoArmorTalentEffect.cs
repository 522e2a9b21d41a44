/*
 * Turns healing the owner could not use into tokenToAdd, with the amount equal to the excess.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ConvertExcessHealIntoArmorTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    public TokenScriptableObject tokenToAdd;
    public LocalizedString notificationContent;


    protected override async Task OnAfterThisCreatureGetsHealed(HealContext healContext)
    {
        // A 5-point heal that restores 2 HP gives 3 tokens. A heal that is fully used gives 0 and
        // returns early.
        int recoveredHps = (healContext.healValue - healContext.recoveredHpAfterHeal).Value;

        if (recoveredHps < 1)
        {
            return;
        }

        TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();

        settings.Amount = recoveredHps;

        await EffectsAPI.AddToken(TalentOwner, tokenToAdd, settings);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
