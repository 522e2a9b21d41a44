/*
 * Async update hooks, one of which also runs when off the board.
 */
using System.Threading.Tasks;

public interface IUpdateTrigger
{
    Task OnUpdate();
    Task OnUpdateEvenOutsideOfBoard();
}
