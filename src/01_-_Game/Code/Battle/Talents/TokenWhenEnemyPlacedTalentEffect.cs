/*
 * When a creature not on the owner's team is played, plays VFX on it, adds token with tokenAmount
 * and an optional turn limit, and shows a notification.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenWhenEnemyPlacedTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    public TokenScriptableObject token;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public LocalizedString notificationContent;

    protected override async Task OnOtherCreaturePlayed(CreatureInstance creature)
    {
        // Team membership comes from AreCreaturesOnTheSameTeam, so allies entering play never
        // trigger this.
        if (EffectsAPI.AreCreaturesOnTheSameTeam(TalentOwner, creature))
            return;

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = tokenAmount;

        EffectsAPI.PlayVfx(vfx, creature, null);

        await EffectsAPI.AddToken(creature, token, tokenSettings);

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
