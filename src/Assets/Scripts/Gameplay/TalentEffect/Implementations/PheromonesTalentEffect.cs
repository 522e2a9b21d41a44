/*
 * Raises the damage of attacks and the speed of creatures that are next to the owner. Adjacency is
 * checked each time damage or speed is worked out, so the bonus follows positions as they change.
 */
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class PheromonesTalentEffect : AbstractTalentEffect
{
    public int damageBoost = 1;
    public int speedBoost = 1;

    /// <summary>
    /// Adds damageBoost to the damage modifier of any attack whose owner is adjacent to the talent
    /// owner.
    /// </summary>
    protected override void ModifyOtherAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
        if (EffectsAPI.AreCreaturesAdjacent(attack.Owner, TalentOwner))
        {
            statModifier.Add(damageBoost);
        }
    }

    protected override void ModifyOtherCreatureSpeed(CreatureInstance creature, ref int speed)
    {
        if (EffectsAPI.AreCreaturesAdjacent(creature, TalentOwner))
        {
            // Example: a creature at speed 4 next to the owner, with speedBoost 1, is read as
            // speed 5.
            speed += speedBoost;
        }
    }
}
