/*
 * Plays the status animation, then gives the target a random curse. The number generator is seeded
 * with the turn count joined to the attack's UniqueId as a string.
 */
using System.Threading.Tasks;

public class MaledictionAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        EffectsAPI.AddRandomCurseToCreature(Target, new SeededNumberGenerator(BattleState.TurnCount.ToString() + AttackInstance.UniqueId));
    }
}
