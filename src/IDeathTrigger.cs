/*
 * Async hook run before a creature dies, given the killing DamageContext.
 */
using System.Threading.Tasks;

public interface IDeathTrigger
{
    Task OnBeforeDeath(CreatureInstance deadCreature, DamageContext coupDeGrace);
}
