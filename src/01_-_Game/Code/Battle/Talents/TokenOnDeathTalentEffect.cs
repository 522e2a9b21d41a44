/*
 * Just before the owner dies, adds tokenAmount of token to the creature opposing it. A
 * notification is queued only if AddToken reports that at least one token was actually added, and
 * nothing happens when no creature opposes the owner.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenOnDeathTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject token;
    public int tokenAmount = 1;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        var opposingCreature = BattleState.GetOpposingCreature(TalentOwner);

        if (opposingCreature == null)
        {
            return;
        }

        bool shouldShowMessage = false;
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        tokenSettings.Amount = tokenAmount;
        var tokenAmountAdded = await EffectsAPI.AddToken(opposingCreature, token, tokenSettings);
        // An add that AddToken reports as zero tokens stays silent.
        if (tokenAmountAdded.AmountOfTokensAdded > 0)
        {
            shouldShowMessage = true;
        }


        if (shouldShowMessage)
        {
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }

    }
}
