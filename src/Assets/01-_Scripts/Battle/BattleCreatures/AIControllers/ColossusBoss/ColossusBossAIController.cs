/*
 * Chooses the boss's move by priority. It prefers a random standard attack other than subdue right
 * after a status move. Otherwise it uses heal below half health, primal rage when heavily
 * debuffed, or subdue when an undizzied enemy has three or more talents. Failing those, it falls
 * back to the base random selection, with the special moves and a recent buff blacklisted.
 */
using System.Linq;

public class ColossusBossAIController : AbstractAIController
{
    public AttackScriptableObject subdueMove;
    public AttackScriptableObject buffMove;
    

    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        AttackInstance moveToUse = null;
        var primalRageMove = this.GetOwnerMoveByAttackEffect<PrimalRageAttackAttackEffect>();

        var allStatusMoves = GetAllStatusMoves();

        // With no history the null-conditional gives null, so this branch is skipped.
        if (this.LastSelectedMove?.MoveType == AttackScriptableObject.AttackType.Status)
        {
            var damagingAttack = GetDamagingMoveToUse();
            if (damagingAttack != null)
            {
                return damagingAttack;
            }
        }
        
        var subdueAttack = this.GetOwnerMoveByAttackData(this.subdueMove);
        // Subdue is allowed only when it is absent from the last three moves: index -1 means never
        // used, and an index above 2 means it is older, e.g. an index of 3 when three moves
        // followed it.
        var subdueNumberOfTurns = GetNumberOfTurnsSinceMoveHasBeenUsed(subdueAttack);
        
        if (Owner.CurrentHealth < Owner.MaxHealth/2)
        {
            // This is an else-if chain, so below half health primal rage and subdue are not
            // considered; if no heal move exists moveToUse stays null and the fallback runs.
            moveToUse = this.GetOwnerMoveByAttackEffect<HealAttackEffect>();
        }
        else if(HasTooMuchDebuffs() && this.LastSelectedMove != primalRageMove)
        {
            moveToUse = primalRageMove;
        }else if (this.EffectsAPI.GetCreatureEnemies(this.Owner).Exists(x => x.TalentInstances.Count >= 3 && !this.EffectsAPI.HasToken(x, ConstantsManager.BattleConfig.dizzyToken)))
        {
            if (subdueNumberOfTurns > 2 || subdueNumberOfTurns == -1)
            {
                moveToUse = subdueAttack;
            }
        }

        if (moveToUse != null) return moveToUse;
        
        // Replaces the caller's list; because it is non-null, the base does not add
        // BannedFromAISelection moves, and null entries from missing moves are stripped there.
        blacklistedMoves = new()
        {
            primalRageMove,
            this.GetOwnerMoveByAttackEffect<HealAttackEffect>(),
            subdueAttack,
        };

        // A buff used within the last three recorded moves is excluded.
        if (this.WasUsedInTheLastTurns(this.GetOwnerMoveByAttackData(this.buffMove), 3))
        {
            blacklistedMoves.Add(this.GetOwnerMoveByAttackData(this.buffMove));
        }
        
        // Sets the controller's stored chance, so it stays at 0.7 for later calls and for the base
        // roll.
        ChanceOfSelectingOtherAttack = 0.7f;

        return base.GetAttackToUse(blacklistedMoves);
    }

    private System.Collections.Generic.List<AttackInstance> GetAllStatusMoves()
    {
        return OwnerUsableMoves.Where(x => x.MoveType == AttackScriptableObject.AttackType.Status).ToList();
    }
    
    /// <summary>
    /// Random standard move other than subdue; the caller treats null as none available.
    /// </summary>
    private AttackInstance GetDamagingMoveToUse()
    {
        return OwnerUsableMoves
            .Where(x => x.MoveType == AttackScriptableObject.AttackType.Standard)
            .Where(x => x.AttackData != subdueMove)
            .ToList()
            .GetRandomElement();
    }

    public override int GetPreferredSlot()
    {
        return 1;
    }

    /// <summary>
    /// True if the non-situational negative token amounts total at least 10, e.g. 2 weak plus 8
    /// others, or weak alone totals at least 3; the lazy query is enumerated once per check.
    /// </summary>
    private bool HasTooMuchDebuffs()
    {
        var debuffs = Owner.TokenInstances
            .Where(x => x.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Negative && !x.IsSituational);
        
        if (debuffs.Aggregate(0, (acc, token) => acc + token.Amount) >= 10)
        {
            return true;
        }

        if (debuffs.Where(x => x.TokenData == ConstantsManager.BattleConfig.weakToken)
                .Aggregate(0, (acc, token) => acc + token.Amount) >= 3)
        {
            return true;
        }

        return false;
    }
}
