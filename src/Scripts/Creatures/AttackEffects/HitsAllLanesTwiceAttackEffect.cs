/*
 * Hits every enemy creature numberOfHits times. Each round is completed across all enemies before
 * the next round starts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class HitsAllLanesTwiceAttackEffect : AbstractAttackEffect, IReceiveDamageTrigger
{
    public int numberOfHits = 2;
    /// <summary>
    /// This class gives an explicit priority of 0 for the damage trigger.
    /// </summary>
    int IReceiveDamageTrigger.BeforeReceiveDamagePriority
    {
        get { return 0; }
    }

    protected override async Task OnUseAttack()
    {
        for (int i = 0; i < numberOfHits; i++)
        {
            // The enemy list is fetched again each round, so later rounds see the board as it
            // stands after the earlier hits.
            List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
            foreach (var enemy in enemies)
            {
                await DamageSpecificCreature(enemy, GetDamage());
            }
        }
    }
}
