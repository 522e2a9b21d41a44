/*
 * Async hook run when the battle ends; it takes no arguments.
 */
using System.Threading.Tasks;

public interface IEndBattleTrigger
{
    Task OnEndBattle();
}
