/*
 * Hits the target slot, then each position adjacent to that slot with the same damage.
 */
using System.Threading.Tasks;

public class AdjacentHitAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        var positions = BattleState.GetAdjacentPositions(TargetPosition);
        foreach (BattlePosition battlePosition in positions)
        {
            // Each adjacent slot runs its own attack sequence in turn, and GetDamage is called
            // again for each one.
            await DamageSlot(battlePosition, GetDamage());
        }
    }
}
