/*
 * Repeats numberOfSelfHits times: plays the animation and visual effect, damages the owner by
 * damagePerSelfHit, waits 300 ms, then heals it by selfHealAmount.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class SelfDevourAttackEffect : AbstractAttackEffect
{
	public int numberOfSelfHits = 3;

	public int damagePerSelfHit = 1;

	public int selfHealAmount = 1;

	public VfxDataScriptableObject vfx;

	protected override async Task OnUseAttack()
	{
		for (int i = 0; i < numberOfSelfHits; i++)
		{
			await PlayStatusAttackAnimation(true);
			EffectsAPI.PlayVfx(vfx, AttackOwner);
			await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, damagePerSelfHit);
			// Stops at once if a self-hit kills the owner, so a dead creature is never healed.
			if (AttackOwner.CurrentHealth <= 0)
			{
				return;
			}
			await UniTask.Delay(300);
			await EffectsAPI.HealCreature(AttackOwner, selfHealAmount);
		}
	}
}
