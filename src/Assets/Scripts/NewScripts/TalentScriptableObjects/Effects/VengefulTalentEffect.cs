/*
 * When a creature on the owner's team dies, the owner gains tokenAmount of tokenToAdd, which
 * expires after numberOfTurns only if limitedTurns is set. A notification is then queued to show
 * after the current attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class VengefulTalentEffect : AbstractTalentEffect
{
	public TokenScriptableObject tokenToAdd;
	public int tokenAmount;

	public bool limitedTurns;
	public int numberOfTurns = 1;

	[TextArea]
	public LocalizedString notificationContent;

	protected override async Task OnAfterCreatureDies(CreatureInstance killedCreature, DamageContext damageContext)
	{
		if (!EffectsAPI.AreCreaturesOnTheSameTeam(killedCreature, TalentOwner))
		{
			return;
		}

		await ApplyBoost();
	}

	private async Task ApplyBoost()
	{
		var tokenSettings = new TokenInstance.TokenSettings();
		tokenSettings.Amount = tokenAmount;
		// When limitedTurns is false, NumberOfTurnsLeft keeps the TokenSettings default.
		if (limitedTurns)
		{
			tokenSettings.NumberOfTurnsLeft = numberOfTurns;
		}
		await EffectsAPI.AddToken(TalentOwner, tokenToAdd, tokenSettings);
		// This message is deferred until the attack sequence ends instead of showing at once.
		await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
	}
}
