/*
 * Damages each creature in the positions GetAlliedPositions returns for the slot facing the owner.
 * That slot has the same slot id on the other player's side.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DualStabAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        var battlePosition = new BattlePosition(AttackOwner);
        var opposingPosition = new BattlePosition(BattleState, battlePosition.slotId, !battlePosition.isPlayer1);
        var potentialAlliesPosition = EffectsAPI.GetAlliedPositions(opposingPosition);

        foreach (var allyPosition in potentialAlliesPosition)
        {
            // Empty slots are skipped, so no damage is sent into a slot without a creature.
            var slotContainsCreature = allyPosition.GetCreature() != null;

            if (slotContainsCreature)
            {
                await DamageSlot(allyPosition, GetDamage());
            }
        }

    }
}
