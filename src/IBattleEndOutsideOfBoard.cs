/*
 * Async hook at battle end, for holders that are not on the board.
 */
using System.Threading.Tasks;

public interface IBattleEndOutsideOfBoard
{
    Task OnBattleEndOutsideOfBoard(BattleState battleState);
}
