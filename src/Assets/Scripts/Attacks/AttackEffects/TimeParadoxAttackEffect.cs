/*
 * Plays the status animation, then instantly kills the attack's target.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class TimeParadoxAttackEffect : AbstractAttackEffect
{
	protected override async Task OnUseAttack()
	{
		await PlayStatusAttackAnimation(true);
		await EffectsAPI.InstantKillCreature(Target);
	}
}
