/*
 * Async hook run before a creature retreats, with a Priority value.
 */
using System.Threading.Tasks;

public interface IBeforeRetreatTrigger
{
    int Priority { get; }
    Task OnBeforeRetreat(CreatureInstance creatureThatWasRetreated);
}
