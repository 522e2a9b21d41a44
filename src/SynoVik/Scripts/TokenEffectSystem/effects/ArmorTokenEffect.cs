/*
 * Joins the receive-damage triggers at priority -20. Both of its hooks complete without changing
 * the damage context.
 */
using System.Threading.Tasks;
using UnityEngine;

public class ArmorTokenEffect : AbstractTokenEffect, IReceiveDamageTrigger
{
    public UnityEngine.Localization.LocalizedString notificationContent;
    public int BeforeReceiveDamagePriority => -20;
    
    public async Task OnBeforeReceivedDamage(DamageContext damageContext)
    {
    }
    
    public Task OnAfterReceivedDamage(DamageContext damageContext)
    {
        return Task.CompletedTask;
    }
}
