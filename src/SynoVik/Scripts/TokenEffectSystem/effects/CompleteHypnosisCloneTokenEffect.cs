/*
 * Whenever the owner is hit, its health is set to 0 directly. The damage value is overwritten with
 * 999 and its number is hidden. A message is then queued for after the current attack sequence.
 * The token is not removed here.
 */
using System.Threading.Tasks;
using UnityEngine;
using Cysharp.Threading.Tasks;

public class CompleteHypnosisCloneTokenEffect : AbstractTokenEffect, IReceiveDamageTrigger
{
    public UnityEngine.Localization.LocalizedString notificationContent;

    public int BeforeReceiveDamagePriority => 10;

    Task IReceiveDamageTrigger.OnAfterReceivedDamage(DamageContext damageContext)
    {
        return Task.CompletedTask;
    }

    async Task IReceiveDamageTrigger.OnBeforeReceivedDamage(DamageContext damageContext)
    {
        if (damageContext.victim == TokenOwner)
        {
            TokenOwner.CurrentHealth = 0;
            damageContext.damageValue = 999;
            damageContext.HideDamageNumber = true;
            
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
            
        }
    }
}
