/*
 * Puts a token on the owner when the move is used; at that turn's end it shows a message and sends
 * the owner to the discard pile.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class SubmergeAttackEffect : AbstractAttackEffect, IEndTurnTrigger
{
	public TokenScriptableObject token;

	public LocalizedString notificationContent;

	private bool isSubmerged;

	protected override async Task OnUseAttack()
	{
		await PlayStatusAttackAnimation(true);
		_ = await EffectsAPI.AddToken(AttackOwner, token);
		isSubmerged = true;
	}

	async Task IEndTurnTrigger.OnEndTurn()
	{
		if (isSubmerged)
		{
			await EffectsAPI.ShowDialogueMessage(notificationContent);
			await EffectsAPI.RetreatToDiscardPile(AttackOwner);
		}
		// Cleared in every case, so a later end of turn with no new use does nothing.
		isSubmerged = false;
	}
}
