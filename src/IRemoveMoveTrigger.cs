/*
 * Async hook run when a move is removed from a creature.
 */
using System.Threading.Tasks;

public interface IRemoveMoveTrigger
{
    Task OnMoveRemovedFromCreature(CreatureInstance creature, AttackInstance move);
}
