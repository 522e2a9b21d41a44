/*
 * Deals the move's damage to the enemy holding the most non-curse talents, then strips all of that
 * enemy's non-curse talents and leaves its curses.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class RemoveTalentsAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        CreatureInstance target = null;
        int numberOfTalents = -1;
        foreach (var enemy in enemies)
        {
            // Starting the count at -1 lets an enemy with zero non-curse talents still be chosen;
            // ties keep the first enemy found, so counts 2, 3, 3 pick the second.
            if (numberOfTalents < enemy.TalentInstances.Count - enemy.TalentInstances.FindAll(talent => talent.IsCurse).Count)
            {
                target = enemy;
                numberOfTalents = enemy.TalentInstances.Count - enemy.TalentInstances.FindAll(talent => talent.IsCurse).Count;
            }
        }
        // With no enemies there is no target and nothing happens.
        if (target == null)
        {
            return;
        }
        await DamageSpecificCreature(target, AttackInstance.AttackDamage);
        foreach (var talent in target.TalentInstances)
        {
            if (talent.IsCurse)
            {
                continue;
            }
            target.RemoveTalent(talent);
        }
    }
}
