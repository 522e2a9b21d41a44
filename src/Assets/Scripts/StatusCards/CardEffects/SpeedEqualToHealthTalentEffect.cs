/*
 * Sets the owner's speed to its current health minus the summed boosts of its speed mutations; for
 * example, health 6 with a +2 mutation gives a speed of 4.
 */
using System.Linq;

public class SpeedEqualToHealthTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    protected override void ModifyThisOwnerSpeed(ref int speed)
    {
        int speedValue = TalentOwner.Mutations.Where(x => x is SpeedMutation).Sum(x => ((SpeedMutation)x).speedBoost);
        speed = TalentOwner.CurrentHealth - speedValue;
    }
}
