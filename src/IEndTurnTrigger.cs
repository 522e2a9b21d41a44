/*
 * Async end-of-turn hook with a Priority value.
 */
using System.Threading.Tasks;

public interface IEndTurnTrigger
{
    int Priority { get; }
    Task OnEndTurn();
}
