/*
 * After the owner uses a Status move, a notification is shown, the opposing enemy takes
 * damageAmount without an attack animation, and the hook then waits 250 ms.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ZappyTalentEffect : AbstractTalentEffect
{
	public int damageAmount = 1;
	[TextArea]
	public LocalizedString notificationContent;
	
	protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
	{
		if(move.MoveType != AttackScriptableObject.AttackType.Status) return;
		var opposingEnemy = EffectsAPI.GetOpposingEnemy(TalentOwner);
		// With no opposing enemy, neither the message nor the damage happens.
		if(opposingEnemy == null) return;
		await EffectsAPI.ShowDialogueMessage(notificationContent);
		await EffectsAPI.DamageCreatureWithoutAttackAnimation(opposingEnemy, damageAmount);
		// Pauses 250 milliseconds before the hook completes.
		await UniTask.Delay(250);
	}
}
