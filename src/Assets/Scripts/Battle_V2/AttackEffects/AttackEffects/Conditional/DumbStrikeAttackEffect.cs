/*
 * Adds damageBonus to this attack's damage only when its owner has no talents.
 */
using UnityEngine;

public class DumbStrikeAttackEffect : AbstractAttackEffect
{
    public int damageBonus = 2;

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        if (AttackOwner.TalentInstances.Count == 0)
        {
            statModifier.Add(damageBonus);
        }
    }
}
