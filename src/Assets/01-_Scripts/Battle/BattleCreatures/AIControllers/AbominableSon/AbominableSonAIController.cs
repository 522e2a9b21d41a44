/*
 * Picks moves by fixed priority: a one-off opening move if enabled, then summoning while fewer
 * than two allies remain, then a heal that uses the adjacent allies, and otherwise the damaging
 * attack. Each move is looked up among the owner's selectable moves, so any branch can return null
 * when that move is missing or unselectable.
 */
using System.Linq;

public class AbominableSonAIController : AbstractAIController
{
    public bool alwaysUseTheSameMoveOnTheFirstTurn;
    public AttackScriptableObject moveToUseFirstMove;
    public AttackScriptableObject damagingAttackMove;
    public AttackScriptableObject summoningAttackMove;
    public AttackScriptableObject sacrificeAlliesToHealMove;

    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        var sacrificeAttack =GetOwnerMoveByAttackData(moveToUseFirstMove);
        var damagingAttack = GetOwnerMoveByAttackData(damagingAttackMove);
        var summoningAttack = GetOwnerMoveByAttackData(summoningAttackMove);
        var sacrificeAlliesToHealAttack = GetOwnerMoveByAttackData(sacrificeAlliesToHealMove);
        
        // First Move, always the same;   
        if (this.LastSelectedMove == null && this.alwaysUseTheSameMoveOnTheFirstTurn)
        {
            // Clearing the public flag makes the opening branch fire only once per controller,
            // because LastSelectedMove stays null until a move is recorded.
            alwaysUseTheSameMoveOnTheFirstTurn = false;
            return sacrificeAttack;
        }
        
        // Must summon more allies if there are less than 2
        if (this.EffectsAPI.GetCreatureAllies(this.Owner).Count < 2 && this.LastSelectedMove != summoningAttack)
        {
            return summoningAttack;
        }

        var allyOnLeft = this.EffectsAPI.GetAllyOnTheLeft(this.Owner);
        var allyOnRight = this.EffectsAPI.GetAllyOnTheRight(this.Owner);
        
        var leftAllyHealth = allyOnLeft != null ? allyOnLeft.CurrentHealth : 0;
        var rightAllyHealth = allyOnRight != null ? allyOnRight.CurrentHealth : 0;
        
        // Heal if missing more than 15 health and the adjacent allies have more than 8 health together
        if (this.Owner.CurrentHealth < this.Owner.MaxHealth - 15 && leftAllyHealth + rightAllyHealth > 8)
        {
            return sacrificeAlliesToHealAttack;
        }
        
        return damagingAttack;
    }

    public override int GetPreferredSlot()
    {
        return 1;
    }
}
