/*
 * Async hook run when a kill happens, given the victim and the damage context.
 */
using System.Threading.Tasks;

public interface IKillTrigger
{
    Task OnKill(CreatureInstance killedCreature, DamageContext damageContext);
}
