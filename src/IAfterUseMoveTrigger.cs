/*
 * Async hook after a creature uses a move, given the user and the move.
 */
using System.Threading.Tasks;

public interface IAfterUseMoveTrigger
{
    Task OnAfterCreatureUsedMove(CreatureInstance moveUser, AttackInstance move);
}
