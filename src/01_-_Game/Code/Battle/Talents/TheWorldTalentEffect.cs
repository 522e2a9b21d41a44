/*
 * Starts a special board graphical effect on the owner when it is played, and stops that effect
 * when the battle ends.
 */
using System.Threading.Tasks;

public class TheWorldTalentEffect : AbstractTalentEffect
{
    protected override Task OnThisCreaturePlayed()
    {
        BattleState.BattleManager.boardDisplayManager.SpecialBattleGraphicalEffectsManager.PlayTheWorldEffect(TalentOwner);

        return Task.CompletedTask;
    }

    protected override Task OnEndBattle()
    {
        BattleState.BattleManager.boardDisplayManager.SpecialBattleGraphicalEffectsManager.StopTheWorldEffect();

        return Task.CompletedTask;
    }
}
