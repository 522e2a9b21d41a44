/*
 * Chooses between stealing debuffs from adjacent allies, protection, and a damaging attack. The
 * adjacent allies' debuff count sets a chance, which is compared with a seeded roll. Protection is
 * used whenever it is available, and damage only when it is not.
 */
using System.Collections.Generic;
using System.Linq;

public class MinionOfAbominableSonAIController : AbstractAIController
{
    public AttackScriptableObject damagingAttackMove;
    public AttackScriptableObject protectionMove;
    public AttackScriptableObject stealNegativeEffectsMove;

    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {

        var damagingAttack = GetOwnerMoveByAttackData(damagingAttackMove);
        var protectionAttackMove = GetOwnerMoveByAttackData(protectionMove);
        var stealNegativeEffectsAttackMove = GetOwnerMoveByAttackData(stealNegativeEffectsMove);

        var allies = this.EffectsAPI.GetCreatureAllies(this.Owner);

        // Each non-situational negative token instance on an adjacent ally adds 0.1, capped at 1.
        // Instances are counted, not amounts, so adjacent allies with 3 and 2 tokens give 0.5.
        float chanceOfNearbyAlliesMustBeHealed = 0;
        foreach (var ally in allies)
        {

            if (this.EffectsAPI.AreCreaturesAdjacent(Owner, ally))
            {
                chanceOfNearbyAlliesMustBeHealed += ally.TokenInstances
                    .FindAll(token => token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Negative && !token.IsSituational)
                    .Count() * 0.1f;

                if (chanceOfNearbyAlliesMustBeHealed > 1)
                {
                    chanceOfNearbyAlliesMustBeHealed = 1;
                }
            }

        }
    
        // The seed is built from the turn count and the owner's slot, plus the run seed and
        // encounter index when a progression manager exists.
        string seed = $"{this.Owner.CurrentPlayerState.BattleState.TurnCount}-{this.Owner.CurrentPlayerState.GetCreatureSlotId(Owner)}";
        if (DiaryProgressionManager.Instance != null)
        {
            seed += $"-{DiaryProgressionManager.Instance.RunSeed}-{DiaryProgressionManager.Instance.currentEncounterIndex}";
        }
        var randomFloat =  new SeededNumberGenerator(seed).GetRandomFloat(0, 1);
        
        // With chance 0.5, a roll of 0.3 steals debuffs and 0.7 moves on.
        if (chanceOfNearbyAlliesMustBeHealed >= randomFloat)
        {
            return stealNegativeEffectsAttackMove;
        }

        if (protectionAttackMove != null)
        {
            return protectionAttackMove;
        }

        return damagingAttack;
    }
}
