/*
 * When an ally of the owner is played, adds tokenAmount of tokenData, with an optional turn limit,
 * to the owner, the new ally or both. It then shows a notification, which appears even when both
 * flags are off.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenWhenAllyPlayedTalentEffect : AbstractTalentEffect
{
    public bool applyTokenToSelf = true;
    public bool applyTokenToTheAlly;
    public TokenScriptableObject tokenData;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public LocalizedString notificationContent;

    protected override async Task OnOtherCreaturePlayed(CreatureInstance creature)
    {
        if (!EffectsAPI.GetCreatureAllies(TalentOwner).Contains(creature))
            return;

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        tokenSettings.Amount = tokenAmount;

        if(limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        if (applyTokenToSelf)
        {
            await EffectsAPI.AddToken(TalentOwner, tokenData, tokenSettings);
        }

        if(applyTokenToTheAlly)
        {
            // The same TokenSettings object is passed to both AddToken calls.
            await EffectsAPI.AddToken(creature, tokenData, tokenSettings);
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
