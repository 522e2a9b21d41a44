/*
 * At end of turn, if the owner's health is 1 or less, shows a message and retreats it to the
 * discard pile.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class CowardlyTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnEndTurn()
    {
        if (TalentOwner.CurrentHealth > 1)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
        await EffectsAPI.RetreatToDiscardPile(TalentOwner, false);
    }
}
