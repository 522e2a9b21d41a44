/*
 * Adds damage based on endless-mode progress. It can hit all enemies or the normal target,
 * repeated numberOfHits times.
 */
using System.Threading.Tasks;
using UnityEngine;

public class OppressionAttackEffect : AbstractAttackEffect
{

    public bool hitsAllLanes;
    public int numberOfHits =1;
    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        var extraDamage = GetExtraDamage();
        if (extraDamage > 0)
        {
            statModifier.Add(extraDamage);

        }
    }

    /// <summary>
    /// Returns (wave index + 1) / 2 using integer division. For example, a wave index of 4 gives 2
    /// and 0 gives 0. It returns 0 when there is no DiaryProgressionManager instance.
    /// </summary>
    public static int GetExtraDamage()
    {
        if (DiaryProgressionManager.Instance == null) return 0;
        
        return (EndlessModeGenerator.GetWaveIndex(DiaryProgressionManager.Instance.currentEncounterIndex) + 1) / 2;
    }

    protected override async Task OnUseAttack()
    {
        for (int i = 0; i < numberOfHits; i++)
        {
            if (hitsAllLanes)
            {
                var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
                foreach (var enemy in enemies)
                {
                    // Each all-lanes hit calls GetDamage, which is expected to include the wave
                    // bonus applied in ModifyThisAttackDamage.
                    await DamageSpecificCreature(enemy, GetDamage());
                }
            }
            else
            {
                await base.OnUseAttack();
            }
        }
    }
}
