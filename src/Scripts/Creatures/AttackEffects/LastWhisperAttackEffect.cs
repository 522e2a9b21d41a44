/*
 * If the creature opposing the owner has a DangerLevel of 4 or less, sets the target's health to 0
 * and deals 999 damage to it. The attack is always removed from its owner afterward.
 */
using System.Threading.Tasks;
using UnityEngine;

public class LastWhisperAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        if (EffectsAPI.GetOpposingEnemy(AttackOwner).DangerLevel <= 4)
        {
            Target.CurrentHealth = 0;
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, 999);
        }
        // Removal happens whether or not the kill branch ran, so this attack can be used only
        // once.
        AttackOwner.RemoveAttack(AttackInstance);
    }
}
