/*
 * Builds up bonus damage for this attack whenever its creature is healed. The boost is cleared
 * when the creature is played and added to this attack's damage through the stat modifier.
 */
using System.Threading.Tasks;
using UnityEngine;

public class IncreaseDamageWhenHealed : AbstractAttackEffect, IBeforeAttackTrigger
{
    public int damageIncreaseUponHeal = 2;

    public bool overrideDamageIncreaseWithHealAmount;

    [SerializeField]
    private int damageboost;

    protected override Task OnThisCreaturePlayed()
    {
        damageboost = 0;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Heals that recover less than 1 HP add nothing. Otherwise the boost grows by either the HP
    /// recovered or a fixed step. For example, a heal recovering 4 HP adds 4 in override mode and 2
    /// by default.
    /// </summary>
    protected override Task OnAfterThisCreatureGetsHealed(HealContext healContext)
    {
        if (healContext.recoveredHpAfterHeal < 1) return Task.CompletedTask;

        if (overrideDamageIncreaseWithHealAmount)
        {
            damageboost = (this.damageboost + healContext.recoveredHpAfterHeal).Value;
        }
        else
        {
            damageboost += damageIncreaseUponHeal;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The boost is added only when it is positive, so an unhealed creature keeps its normal
    /// damage.
    /// </summary>
    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        if (damageboost > 0)
        {
            statModifier.Add(damageboost);
        }
    }
}
