/*
 * Async hooks before and after taking damage; the before-hook has its own priority.
 */
using System.Threading.Tasks;

public interface IReceiveDamageTrigger
{
    int BeforeReceiveDamagePriority { get; }
    Task OnBeforeReceivedDamage(DamageContext damageContext);
    Task OnAfterReceivedDamage(DamageContext damageContext);
}
