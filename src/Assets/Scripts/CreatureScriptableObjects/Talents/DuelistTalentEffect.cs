/*
 * Replaces the owner's speed with the speed of the enemy directly opposite it, minus the owner's
 * speed-mutation boosts.
 */
using System.Linq;
using UnityEngine;

public class DuelistTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    protected override void ModifyThisOwnerSpeed(ref int speed)
    {
        CreatureInstance directOpponent = EffectsAPI.GetOpposingEnemy(TalentOwner);
        if (directOpponent == null)
        {
            return;
        }

        // If the facing enemy has a usable talent of this same kind, neither creature's speed is
        // copied.
        if (directOpponent.TalentInstances.Any(x => x.TalentEffect is DuelistTalentEffect && x.CanUseTalent))
        {
            return;
        }

        // Example: the opponent has speed 7 and the owner has two SpeedMutations of 1 each, so
        // speed becomes 5.
        int totalSpeedBonus = TalentOwner.Mutations.Where(x => x is SpeedMutation).Sum(x => ((SpeedMutation)x).speedBoost);
        speed = directOpponent.Speed - totalSpeedBonus;
    }
}
