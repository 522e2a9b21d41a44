/*
 * Grants extra attacks to the token's owner. When attacks are gathered, each granted attack that
 * has an AttackEffect is refreshed for the owner first. Afterwards, those whose Owner is the
 * token's owner are appended. On initialization, any pending attack with the same UniqueId as a
 * granted one is swapped for the granted instance, so both lists hold the same object. Removal
 * through RemoveAttackToAdd or the remove-move trigger drops the attack from the granted list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class GiveMoveTokenEffect : AbstractTokenEffect, IAttackModifier, IRemoveMoveTrigger
{
    public List<AttackInstance> AttackInstancesToAdd { get => attackInstancesToAdd; set => attackInstancesToAdd = value; }
    [SerializeField, HideInInspector] private List<AttackInstance> attackInstancesToAdd = new List<AttackInstance>();

    public void RemoveAttackToAdd(AttackInstance attack)
    {
        if (attackInstancesToAdd?.Contains(attack) == true)
        {
            attackInstancesToAdd.Remove(attack);
        }
    }

    void IAttackModifier.ModifyAttacks(CreatureInstance creature, ref List<AttackInstance> attackInstances)
    {
        if (creature != TokenOwner) return;
        // A null list is replaced with an empty one, so the token then grants nothing instead of
        // failing.
        if (attackInstancesToAdd == null) attackInstancesToAdd = new List<AttackInstance>();

        foreach (var newAttack in attackInstancesToAdd)
        {
            if (newAttack.AttackEffect != null) newAttack.RefreshAttackProperties(TokenOwner, true);
        }

        foreach (var newAttack in attackInstancesToAdd)
        {
            if (newAttack.Owner == TokenOwner)
                attackInstances.Add(newAttack);
        }
    }

    public override void ExtraInitializeLogic()
    {
        if (attackInstancesToAdd == null) return;
        if (TokenOwner?.CurrentPlayerState == null) return;
        var playerState = TokenOwner.CurrentPlayerState;

        // A copy is iterated because PendingAttacks changes inside the loop, and changing a List
        // while enumerating it throws.
        var originalAttacks = new List<AttackInstance>(playerState.PendingAttacks);

        /// This is a work around to allow the token to be assigned to a specific attack instance.
        foreach (var attack in originalAttacks)
        {
            if (attackInstancesToAdd.Any(x => x.UniqueId == attack.UniqueId))
            {
                playerState.PendingAttacks.Remove(attack);
                // The swapped instance goes to the end of PendingAttacks, which changes the order.
                // If several granted attacks share a UniqueId, the earliest one is used.
                var newAttackInstance = attackInstancesToAdd.First(x => x.UniqueId == attack.UniqueId);
                playerState.PendingAttacks.Add(newAttackInstance);
            }
        }
    }

    /// <summary>
    /// The creature argument is ignored. Any removal of a granted instance drops it from the list.
    /// </summary>
    Task IRemoveMoveTrigger.OnMoveRemovedFromCreature(CreatureInstance creature, AttackInstance move)
    {
        if (attackInstancesToAdd?.Contains(move) == true)
        {
            attackInstancesToAdd.Remove(move);
        }
        return Task.CompletedTask;
    }
}
