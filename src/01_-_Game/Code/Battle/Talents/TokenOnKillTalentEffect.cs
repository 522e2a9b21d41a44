/*
 * Each time the owner kills a creature, adds tokenamount of token to the owner and queues a
 * notification after the current attack sequence. The message is queued however many tokens
 * AddToken reports.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenOnKillTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject token;
    public int tokenamount = 1;
    public LocalizedString notificationContent;

    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        tokenSettings.Amount = tokenamount;
        await EffectsAPI.AddToken(TalentOwner, token, tokenSettings);


        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
    }
}
