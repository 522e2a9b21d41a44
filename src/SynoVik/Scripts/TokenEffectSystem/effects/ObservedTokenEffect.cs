/*
 * Runs after any token change on any creature, not only changes to this token. If this token's
 * Amount has reached lethalAmount and the owner's DangerLevel is below 6, the owner's health is
 * zeroed. Then 999 damage is dealt without an animation and a message is shown.
 */
using System.Threading.Tasks;
using UnityEngine;

public class ObservedTokenEffect : AbstractTokenEffect, IAfterAppliedTokenChangeTrigger
{
    [SerializeField] private int lethalAmount = 2;
    public UnityEngine.Localization.LocalizedString notificationContent;


    #region Defeat Condition

    public async Task OnAfterAppliedTokenChange(TokenContext tokenContext)
    {
        if (TokenInstance.Amount >= lethalAmount && TokenOwner.DangerLevel < 6)
        {
            TokenOwner.CurrentHealth = 0;
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(TokenOwner, 999);
            await EffectsAPI.ShowDialogueMessage( notificationContent);
        }
    }

    #endregion
}
