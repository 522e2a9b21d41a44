/*
 * Its owner-attack hook has an empty body, so attack damage passes through unchanged.
 */
using UnityEngine;

public class DetectedTokenEffect : AbstractTokenEffect
{
    [SerializeField]
    protected override void ModifyOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {

    }
}
