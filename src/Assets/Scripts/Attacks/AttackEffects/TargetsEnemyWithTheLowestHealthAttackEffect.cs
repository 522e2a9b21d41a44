/*
 * Damages the enemy with the least current health, or runs the base attack when no enemy
 * qualifies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class TargetsEnemyWithTheLowestHealthAttackEffect : AbstractAttackEffect
{
	protected override async Task OnUseAttack()
	{
		List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
		// Starting at 999, only enemies below 999 health count; ties keep the first found, so 4,
		// 2, 2 picks the second.
		int lowestHP = 999;
		CreatureInstance creatureToTarget = null;
		foreach (CreatureInstance enemy in enemies)
		{
			if (enemy.CurrentHealth < lowestHP)
			{
				lowestHP = enemy.CurrentHealth;
				creatureToTarget = enemy;
			}
		}
		if (creatureToTarget == null)
		{
			await base.OnUseAttack();
			return;
		}
		BattlePosition battlePosition = EffectsAPI.GetCreatureBattlePosition(creatureToTarget);
		await DamageSlot(battlePosition, AttackInstance.AttackDamage);
	}
}
