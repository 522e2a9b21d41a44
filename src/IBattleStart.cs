/*
 * Async hook run when a battle starts, given its BattleState.
 */
using System.Threading.Tasks;

public interface IBattleStart
{
    Task OnBattleStart(BattleState battleState);
}
