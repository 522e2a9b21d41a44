/*
 * Marks the owner to leave the board at the end of the turn in which the move was used, sending it
 * to hand or to the discard pile. Using the move can also put a token on the target.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class RetreatOnEndTurnAttackEffect : AbstractAttackEffect
{
	public bool retreatToHandInsteadOfDiscardPile = true;

	public UnityEngine.Localization.LocalizedString notificationContent;

	public bool applyToken;

	public TokenScriptableObject tokenToApply;

	/// <summary>
	/// Set on use and cleared after the retreat, or when the owner is dead by end of turn, so one
	/// use causes at most one retreat.
	/// </summary>
	[SerializeField][HideInInspector]
	private bool needsToRetreat;

	protected override async Task OnUseAttack()
	{
		needsToRetreat = true;
		await base.OnUseAttack();
		if (applyToken)
		{
			_ = await EffectsAPI.AddToken(Target, tokenToApply, null);
		}
	}

	protected override async Task OnEndTurn()
	{
        if (!needsToRetreat)
        {
            return;
        }

        if (AttackOwner.CurrentHealth <= 0)
        {
			needsToRetreat = false;
            return;
        }

		// Creatures owned by player 2 retreat without showing the message.
		if (!AttackOwner.IsPlayer2Creature)
		{
			await EffectsAPI.ShowDialogueMessage(notificationContent);
		}

		if (retreatToHandInsteadOfDiscardPile)
		{
			await EffectsAPI.RetreatToHand(AttackOwner);
		}
		else
		{
			await EffectsAPI.RetreatToDiscardPile(AttackOwner);
		}

		needsToRetreat = false;
	}

	protected override int GetEndTurnPriority()
	{
		return -1;
	}
}
