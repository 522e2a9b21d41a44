/*
 * After the base attack, swaps board slots with the ally on the left, if there is one.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class SwitchWithAllyToTheLeftAttackEffect : AbstractAttackEffect
{
	protected override async Task OnUseAttack()
	{
		await base.OnUseAttack();
		CreatureInstance allyAtLeft = EffectsAPI.GetAllyOnTheLeft(AttackOwner);
		if (allyAtLeft == null)
		{
			return;
		}
		// The owner's position is read before either move, so the ally ends up in the owner's
		// original slot.
		BattlePosition attackOwnerBattlePosition = EffectsAPI.GetCreatureBattlePosition(AttackOwner);
		EffectsAPI.MoveCardToOtherSlot(AttackOwner, EffectsAPI.GetCreatureBattlePosition(allyAtLeft).slotId);
		await EffectsAPI.MoveCardToOtherSlot(allyAtLeft, attackOwnerBattlePosition.slotId);
	}
}
