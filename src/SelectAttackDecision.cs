/*
 * Toggles an attacker's chosen attack in its player's pending-attack list and keeps the board's
 * selection display in step. Choosing the attack that is already pending cancels it. Choosing
 * another one replaces any earlier choice by the same attacker, so each creature holds at most one
 * pending attack through this path. UnselectAttack performs only the cancel step and finds the
 * player through the attack's Owner.
 */
using System.Linq;

public class SelectAttackDecision : AbstractDecision
{
    public AttackInstance attackToUse;
    public CreatureInstance attacker;

    public SelectAttackDecision(AttackInstance attackToUse, CreatureInstance attacker)
    {
        this.attackToUse = attackToUse;
        this.attacker = attacker;
    }

    public static void UnselectAttack(BattleState state, AttackInstance attack)
    {
        var attacker = attack.Owner;

        state.GetCreaturePlayerState(attacker).PendingAttacks.Remove(attack);
        state.BattleManager.boardDisplayManager.SetSelectedAttackDisplay(attacker, attack, false);
    }

    public override void ApplyDecision(BattleState state)
    {
        var attackerPlayerState = state.GetCreaturePlayerState(attacker);

        // Selecting the same attack a second time works as a deselect. The select sound plays here
        // for either side, and then the method stops.
        if (attackerPlayerState.PendingAttacks.Contains(attackToUse))
        {
            attackerPlayerState.PendingAttacks.Remove(attackToUse);
            state.BattleManager.boardDisplayManager.SetSelectedAttackDisplay(attacker, attackToUse, false);
            
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.moveSelectSound); 
            return;
        }

        // Only the first pending attack owned by this attacker is replaced. Pending attacks of
        // other creatures stay queued.
        var existingAttack = attackerPlayerState.PendingAttacks.Where(x => x.Owner == attacker)
            .FirstOrDefault();
        if (existingAttack != null)
        {
            attackerPlayerState.PendingAttacks.Remove(existingAttack);
            state.BattleManager.boardDisplayManager.SetSelectedAttackDisplay(attacker, existingAttack, false);
        }

        attackerPlayerState.PendingAttacks.Add(attackToUse);
        state.BattleManager.boardDisplayManager.SetSelectedAttackDisplay(attacker, attackToUse, true);
        state.BattleManager.boardDisplayManager.ScrollTowardsMoveIfNotVisible(attacker, attackToUse, false);

        // On selection, the sound plays only for player 1 creatures.
        if (!attacker.IsPlayer2Creature)
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.moveSelectSound);        

        state.BattleManager.boardDisplayManager.StopNavigatingSelectedCardAttacks();
    }
}
