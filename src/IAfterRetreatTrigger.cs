/*
 * Async hook after a retreat, given the former position, plus a Priority.
 */
using System.Threading.Tasks;

public interface IAfterRetreatTrigger
{
    int Priority { get; }
    Task OnAfterRetreat(CreatureInstance creatureThatWasRetreated, BattlePosition formerPosition);
}
