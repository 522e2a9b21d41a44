/*
 * Async hook run when a creature is played, with a Priority value.
 */
using System.Threading.Tasks;

public interface ICreaturePlayedTrigger
{
    int Priority { get; }
    Task OnCreaturePlayed(CreatureInstance creature);
}
