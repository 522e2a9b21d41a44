/*
 * Damages each ally by allyDamage, then heals the owner by healAmount and gives it a damage token
 * of damageBoost.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class TreacheryAttackEffect : AbstractAttackEffect
{
	public int allyDamage = 1;

	public int healAmount = 2;

	public int damageBoost = 2;

	protected override async Task OnUseAttack()
	{
		var allyCreatures = EffectsAPI.GetCreatureAllies(AttackOwner);
		foreach (var item in allyCreatures)
		{
			await DamageSpecificCreature(item, allyDamage);
		}
		await EffectsAPI.HealCreature(AttackOwner, healAmount);
		await EffectsAPI.AddDamageToken(AttackOwner, damageBoost);
	}
}
