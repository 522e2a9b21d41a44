/*
 * Async hook before a creature attacks, given the damage context, with a Priority.
 */
using System.Threading.Tasks;

public interface IBeforeAttackTrigger
{
    int Priority { get; }
    Task OnBeforeCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext);
}
