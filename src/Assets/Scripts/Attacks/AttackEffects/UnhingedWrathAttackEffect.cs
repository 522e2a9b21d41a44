/*
 * Hits every enemy with the move's damage over several passes, with more passes when there are
 * fewer enemies.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class UnhingedWrathAttackEffect : AbstractAttackEffect, IReceiveDamageTrigger
{
	protected override async Task OnUseAttack()
	{
		var targets = EffectsAPI.GetCreatureEnemies(AttackOwner);
		int enemyCount = targets.Count;
		await PlayStatusAttackAnimation(false);
		// Runs 4 minus the starting enemy count times: 3 enemies give 1 pass, 1 enemy gives 3, and
		// 4 or more give none.
		for (int i = 0; i <= 3 - enemyCount; i++)
		{
			targets = EffectsAPI.GetCreatureEnemies(AttackOwner);
			foreach (var creature in targets)
			{
				await DamageSpecificCreature(creature, AttackInstance.AttackDamage);
			}
		}
	}
}
