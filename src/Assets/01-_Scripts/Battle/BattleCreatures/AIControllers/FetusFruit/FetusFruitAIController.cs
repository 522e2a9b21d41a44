/*
 * Decides when to use the owner's reset move, based on the state of a specific allied creature. A
 * random roll is compared with a chance derived from that ally's revive and time-paradox move
 * uses. Otherwise it defers to the base selection with the reset move blacklisted.
 */
using System.Collections.Generic;

public class FetusFruitAIController : AbstractAIController
{
    public CreatureScriptableObject timeBoss;

    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        var resetMove = this.GetOwnerMoveByAttackEffect<RefreshLimitedUseAttackEffect>();

        var rndValue = RandomManager.RandomFloat(0, 1);
        var chanceOfUsingResetMove = GetChanceOfUsingResetMove(resetMove);

        if (rndValue < chanceOfUsingResetMove && resetMove != null)
        {
            return resetMove;
        }

        // Blacklisting keeps the base fallback from picking the reset move after the roll failed.
        blacklistedMoves = new List<AttackInstance>()
        {
            resetMove,
        };
        return base.GetAttackToUse(blacklistedMoves);
    }

    
    private float GetChanceOfUsingResetMove(AttackInstance resetMove)
    {

        var timeBossCreature = this.EffectsAPI.GetCreatureAllies(this.Owner).Find(creature => creature.CreatureData == this.timeBoss);

        // Prevents using the reset move on two consecutive calls.
        if (this.LastSelectedMove == resetMove) return 0;

        if (timeBossCreature == null)
        {
            return 0;
        }

        // If the ally lacks the move, ?. yields null, which is not 0, so the check falls through.
        // Exhausted revive gives 1, an exhausted time paradox gives 0.6, and otherwise 0.
        if (timeBossCreature.AttackInstances.Find(x => x.AttackEffect is ReviveAllyAttackEffect)?.CurrentNumberOfUses == 0)
        {
            return 1;
        }
        
        if (timeBossCreature.AttackInstances.Find(x => x.AttackEffect is TimeParadoxAttackEffect)?.CurrentNumberOfUses == 0)
        {
            return 0.6f;
        }

        return 0;
    }

    public override int GetPreferredSlot()
    {
        return 0;
    }
}
