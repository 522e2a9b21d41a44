/*
 * After the status animation, fills every empty slot among the owner's allied positions with a new
 * temporary creature made from creatureToSummon. Each one is placed for the owner's player through
 * the battle manager.
 */
using System.Threading.Tasks;
using UnityEngine;

public class FillBoardWithAlliesAttackEffect : AbstractAttackEffect
{
    public CreatureScriptableObject creatureToSummon;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        var battleManager = AttackOwnerPlayerState.BattleState.BattleManager;
        var attackerBattlePosition = EffectsAPI.GetCreatureBattlePosition(AttackOwner);
        var alliedPositions = EffectsAPI.GetAlliedPositions(attackerBattlePosition);

        foreach (var alliedPosition in alliedPositions)
        {
            // Occupied slots are left alone; each empty slot gets its own generated creature,
            // placed one at a time.
            var slotIsVoid = alliedPosition.GetCreature() == null;

            if (slotIsVoid)
            {
                var creature = EffectsAPI.GenerateTemporaryCreature(creatureToSummon, AttackOwnerPlayerState);
                
                await battleManager.PlaceCardToBoard(AttackOwnerPlayerState, creature, alliedPosition.slotId);
            }
        }
    }
}
