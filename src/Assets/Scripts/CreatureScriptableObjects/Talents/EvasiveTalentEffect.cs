/*
 * Draws one card both when the owner is played and just before it retreats. The message is shown
 * only when a card was actually drawn.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class EvasiveTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnBeforeRetreatThisCreature()
    {
        System.Collections.Generic.List<CreatureInstance> drawnCards =
        await EffectsAPI.DrawCard(1);

        // An empty draw result skips the message.
        if (drawnCards.Count > 0)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }

    protected override async Task OnThisCreaturePlayed()
    {
        System.Collections.Generic.List<CreatureInstance> drawnCards =
        await EffectsAPI.DrawCard(1);

        if (drawnCards.Count > 0)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
