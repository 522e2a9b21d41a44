/*
 * At each turn end the owner gains speedBonus speed tokens and attackBonus attack tokens, added
 * one at a time, then a message is shown. With the defaults of 1, that is one of each per turn.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class EverGrowingTalentEffect : AbstractTalentEffect
{
    public int speedBonus = 1;
    public int attackBonus = 1;

    public LocalizedString notificationContent;

    protected override async Task OnEndTurn()
    {
        for (int i = 0; i < speedBonus; i++)
        {
            await EffectsAPI.AddSpeedToken(TalentOwner, 1, null);
        }

        for (int i = 0; i < attackBonus; i++)
        {
            await EffectsAPI.AddDamageToken(TalentOwner, 1, null);
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
