/*
 * Damages the enemy in the lowest slot, the highest slot, or both, as targetSlot chooses, using
 * the move's damage. Each scan starts from the default TargetPosition and replaces it only when an
 * enemy's slot beats the starting value.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;

public class TargetsEnemyAtExtremityAttackEffect : AbstractAttackEffect
{
	public enum TargetSlot
	{
		leftmost,
		rightmost,
		both
	}

	public TargetSlot targetSlot;

	private int slotToTarget;

	protected override async Task OnUseAttack()
	{
		if (targetSlot == TargetSlot.leftmost || targetSlot == TargetSlot.both)
		{
            var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
            BattlePosition leftMostPosition = TargetPosition;
            // Starting at int.MaxValue means any enemy beats it; with no enemies, TargetPosition
            // is hit.
            slotToTarget = int.MaxValue;
            foreach (CreatureInstance enemy2 in enemies)
            {
                if (EffectsAPI.GetCreatureBattlePosition(enemy2).slotId < slotToTarget)
                {
                    slotToTarget = EffectsAPI.GetCreatureBattlePosition(enemy2).slotId;
                    leftMostPosition = EffectsAPI.GetCreatureBattlePosition(enemy2);
                }
            }
            await DamageSlot(leftMostPosition, AttackInstance.AttackDamage);
		}

        // With both, the right scan uses a fresh enemy list taken after the left hit, and an enemy
        // that is both leftmost and rightmost can be chosen by both scans.
        if (targetSlot == TargetSlot.rightmost || targetSlot == TargetSlot.both)
        {
			var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
			BattlePosition rightMostPosition = TargetPosition;
            // Only slots above 0 replace the start value; with enemies only in slot 0, or none,
            // TargetPosition is damaged.
            slotToTarget = 0;
            foreach (CreatureInstance enemy2 in enemies)
			{
				if (EffectsAPI.GetCreatureBattlePosition(enemy2).slotId > slotToTarget)
				{
					slotToTarget = EffectsAPI.GetCreatureBattlePosition(enemy2).slotId;
					rightMostPosition = EffectsAPI.GetCreatureBattlePosition(enemy2);
				}
			}
			await DamageSlot(rightMostPosition, AttackInstance.AttackDamage);
		}
	}
}
