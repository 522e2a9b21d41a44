/*
 * Before each attack by the owner, rolls a chance to add token to the victim. After the move
 * finishes, it shows one notification if any roll succeeded during that move. needToShowMessage
 * carries the result between the two hooks and is cleared on play and after the message.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ToxicSkinTalentEffect : AbstractTalentEffect
{
    [Range(0f, 1f)]
    public float percentageChanceToApplyToken = 1f;
    public TokenScriptableObject token;
    public LocalizedString notificationContent;

    bool needToShowMessage;

    protected override Task OnThisCreaturePlayed()
    {
        needToShowMessage = false;
        return base.OnThisCreaturePlayed();
    }

    protected override async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        // Example: with a chance of 0.25, any roll above 0.25 skips the token for this attack.
        if (RandomManager.RandomFloat(0f, 1f) > percentageChanceToApplyToken)
            return;

        needToShowMessage = true;
        
        await EffectsAPI.AddToken(damageContext.victim, token);
    }

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        await base.OnAfterThisCreatureUseMove(move);

        if (needToShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            needToShowMessage = false;
        }
    }
}
