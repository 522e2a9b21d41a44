/*
 * Adds bonusDamage on a random roll and shows a notice after the move when the bonus applied.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ClumsyStrikeEffect : AbstractAttackEffect
{
    public int bonusDamage = 2;
    public float percentageChanceToDamageBoost = 0.5f;

    public LocalizedString notificationContent;

    private bool shouldShowMessage;

    protected override int GetDamage()
    {
        // A roll above the chance keeps base damage. With a chance of 0.5, a roll of 0.3 adds
        // bonusDamage, so base 4 becomes 6.
        if (RandomManager.RandomFloat(0, 1) > percentageChanceToDamageBoost)
        {
            return base.GetDamage();
        }

        // The flag lets OnAfterThisCreatureUseThisMove show the notice once and then reset it.
        shouldShowMessage = true;
        return base.GetDamage() + bonusDamage;
    }

    protected override async Task OnAfterThisCreatureUseThisMove()
    {
        if (shouldShowMessage)
        {
            shouldShowMessage = false;
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
