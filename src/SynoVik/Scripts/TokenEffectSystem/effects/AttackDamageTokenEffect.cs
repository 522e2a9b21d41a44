/*
 * Adds damageAdd times the token's Amount to the owner's attacks, so 1 with 3 stacks gives +3.
 */
using UnityEngine;

public class AttackDamageTokenEffect : AbstractTokenEffect
{
    [SerializeField] private int damageAdd = 1;

    protected override void ModifyOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
        statModifier.Add(damageAdd * TokenInstance.Amount);
    }
}
