/*
 * Runs a status move that gives a token to each enemy of the attacker whose slot id is no greater
 * than the target's, which includes the target itself.
 */
using System.Linq;
using System.Threading.Tasks;

public class ApplyTokenToTargetAndThoseToItsLeftAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject tokenData;
    public VfxDataScriptableObject vfxOnTargetedCreatures;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();
        var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);

        // The target must be on the board, because its position is read here.
        var targetPosition = BattleState.GetCreatureBattlePosition(Target).slotId;

        // ToList iterates over a copy, so entries can be removed from enemies inside the loop;
        // with the target in slot 1, enemies in slots 0 and 1 stay and one in slot 2 is dropped.
        foreach (var enemy in enemies.ToList())
        {
            if (BattleState.GetCreatureBattlePosition(enemy).slotId > targetPosition)
            {
                enemies.Remove(enemy);
            }
        }

        foreach (var enemy in enemies
                )
        {
            EffectsAPI.PlayVfx(vfxOnTargetedCreatures, enemy);

            await EffectsAPI.AddToken(enemy, tokenData);
        }
    }
}
