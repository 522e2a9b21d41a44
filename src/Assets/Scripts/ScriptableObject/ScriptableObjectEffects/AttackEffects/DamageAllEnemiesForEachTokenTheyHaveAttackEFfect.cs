/*
 * Hits each enemy for the summed amount of its own tokenToCheck tokens, without an attack
 * animation.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

public class DamageAllEnemiesForEachTokenTheyHaveAttackEFfect : AbstractAttackEffect
{
    public TokenScriptableObject tokenToCheck;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        int damageToEveryone = 0;

        await PlayStatusAttackAnimation();

        foreach (var enemy in enemies)
        {
            // The total is recomputed per enemy, not accumulated across enemies. Instances with
            // amounts 1 and 2 deal 3 to that enemy, and an enemy with none is skipped.
            damageToEveryone = enemy
                .TokenInstances.Where(x => x.TokenData == tokenToCheck)
                .Aggregate(0, (acc, token) => acc + token.Amount);

            if (damageToEveryone > 0)
            {
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(
                    enemy,
                    damageAmount: damageToEveryone
                );
            }
        }
    }
}
