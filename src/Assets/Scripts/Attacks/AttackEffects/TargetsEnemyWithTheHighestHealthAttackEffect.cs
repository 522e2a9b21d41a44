/*
 * Damages the enemy with the most current health, optionally after the status animation, and falls
 * back to the base attack when no enemy qualifies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class TargetsEnemyWithTheHighestHealthAttackEffect : AbstractAttackEffect
{
	public bool playStatusAnimationBeforeAttacking;

	protected override async Task OnUseAttack()
	{
		List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
		// Starting at 0 skips enemies at 0 health or less; ties keep the first enemy, so 5, 7, 7
		// picks the second.
		int highestHP = 0;
		CreatureInstance creatureToTarget = null;
		foreach (CreatureInstance enemy in enemies)
		{
			if (enemy.CurrentHealth > highestHP)
			{
				highestHP = enemy.CurrentHealth;
				creatureToTarget = enemy;
			}
		}
		if (playStatusAnimationBeforeAttacking)
		{
			await PlayStatusAttackAnimation(false);
		}
		// With no enemies, or none above 0 health, the base attack runs instead.
		if (creatureToTarget == null)
		{
			await base.OnUseAttack();
		}
		else
		{
			BattlePosition battlePosition = EffectsAPI.GetCreatureBattlePosition(creatureToTarget);
			await DamageSlot(battlePosition, AttackInstance.AttackDamage);
		}
	}
}
