/*
 * Adds bonusDamage for each ally whose DangerLevel is exactly 1; e.g. three such allies and
 * bonusDamage 1 give +3.
 */
using UnityEngine;

public class FlockAttackAttackEffect : AbstractAttackEffect
{
    public int bonusDamage = 1;

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        var alliedCreatures = EffectsAPI.GetCreatureAllies(AttackOwner);

        foreach (var ally in alliedCreatures)
        {
            if (ally.DangerLevel == 1)
            {
                statModifier.Add(bonusDamage);
            }
        }
    }
}
