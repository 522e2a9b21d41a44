/*
 * When the owner is placed, an enemy directly opposite it is sent to the discard pile after a
 * message; with no such enemy, nothing happens.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DauntingTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnThisCreaturePlayed()
    {
        var opposingEnemy = EffectsAPI.GetOpposingEnemy(TalentOwner);

        if (opposingEnemy == null)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);

        await EffectsAPI.RetreatToDiscardPile(opposingEnemy, false);
    }
}
