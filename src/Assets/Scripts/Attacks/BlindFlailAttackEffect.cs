/*
 * Deals the attack's damage to one randomly chosen enemy of the attacker instead of the selected
 * target.
 */
using System;
using System.Threading.Tasks;
using Sirenix.Utilities;
using UnityEngine;

public class BlindFlailAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        CreatureInstance target = EffectsAPI.GetCreatureEnemies(AttackOwner).GetRandomElement();
        await DamageSpecificCreature(target, GetDamage());
    }
}
