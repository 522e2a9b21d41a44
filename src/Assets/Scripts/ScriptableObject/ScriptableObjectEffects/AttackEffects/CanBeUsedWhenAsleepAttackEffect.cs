/*
 * Lets its attack be chosen while the owner sleeps by lifting a sleep token's blocker. With
 * onlyWhileAsleep set, it also blocks the attack when no such blocker is present.
 */
using System.Collections.Generic;
using System.Linq;

public class CanBeUsedWhenAsleepAttackEffect : AbstractAttackEffect
{
    public bool onlyWhileAsleep;

    protected override void ModifyThisOwnerAttackSelectionBlockers(
        AttackInstance attack,
        List<IEffectSource> attackSelectionBlockers
    )
    {
        if (this.AttackInstance != attack)
            return;

        if (onlyWhileAsleep)
        {
            attackSelectionBlockers.Add(this.AttackInstance);
        }

        // The loop runs over a copy so entries can be removed mid-loop. Only a sleep blocker
        // already in the list when this runs is lifted, together with the self-block added above.
        foreach (IEffectSource blockerEffectSource in attackSelectionBlockers.ToList())
        {
            if (
                blockerEffectSource is TokenInstance token
                && token.TokenData == ConstantsManager.BattleConfig.sleepToken
            )
            {
                attackSelectionBlockers.Remove(blockerEffectSource);
                attackSelectionBlockers.Remove(this.AttackInstance);
            }
        }
    }
}
