/*
 * Brings back the graveyard creature with the lowest max health, at full health and with its
 * tokens cleared. It goes to an empty board slot and gets the optional token there; when no slot
 * is empty, it is passed to EffectsAPI.AddCreature and gets no token.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ReviveAllyAttackEffect : AbstractAttackEffect
{
	public UnityEngine.Localization.LocalizedString notificationContent;

	public TokenScriptableObject tokenToApplyToRevivedAlly;

	protected override async Task OnUseAttack()
	{
		// The ally is chosen before the animation plays; with an empty graveyard the animation
		// still plays, but nothing is revived and no message is shown.
		CreatureInstance allyToRevive = GetAllyToRevive();
		await PlayStatusAttackAnimation(true);
		if (allyToRevive == null)
		{
			return;
		}

		_ = AttackOwner.CurrentPlayerState.Graveyard.Remove(allyToRevive);
		allyToRevive.CurrentHealth = allyToRevive.MaxHealth;
		allyToRevive.ClearTokens();
		int emptySlotIndex = AttackOwnerPlayerState.GetEmptyBoardSlotIndex();
		if (emptySlotIndex == -1)
		{
			await EffectsAPI.AddCreature(allyToRevive, AttackOwnerPlayerState);
		}
		else
		{
			await BattleState.BattleManager.PlaceCardToBoard(AttackOwnerPlayerState, allyToRevive, emptySlotIndex);
			if (tokenToApplyToRevivedAlly != null)
			{
				_ = await EffectsAPI.AddToken(allyToRevive, tokenToApplyToRevivedAlly);
			}
		}

		await EffectsAPI.ShowDialogueMessage(notificationContent);
	}

	private CreatureInstance GetAllyToRevive()
	{
		// OrderBy is stable, so ties on max health keep graveyard order.
		return AttackOwner.CurrentPlayerState.Graveyard.OrderBy((CreatureInstance creature) => creature.MaxHealth).FirstOrDefault();
	}
}
