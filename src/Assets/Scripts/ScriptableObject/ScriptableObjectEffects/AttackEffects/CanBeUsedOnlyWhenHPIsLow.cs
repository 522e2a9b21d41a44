/*
 * Blocks selection of its own attack unless the owner's current health is at or below
 * HPUnderWhichMoveIsAllowedToBeUsed; with the default of 1, that means 1 HP or less.
 */
using System.Collections.Generic;

public class CanBeUsedOnlyWhenHPIsLow : AbstractAttackEffect
{
    public int HPUnderWhichMoveIsAllowedToBeUsed = 1;

    protected override void ModifyThisOwnerAttackSelectionBlockers(
        AttackInstance attack,
        List<IEffectSource> attackSelectionBlockers
    )
    {
        if (this.AttackInstance != attack)
        {
            return;
        }

        if (AttackOwner.CurrentHealth <= HPUnderWhichMoveIsAllowedToBeUsed)
        {
            return;
        }

        attackSelectionBlockers.Add(this.AttackInstance);
    }
}
