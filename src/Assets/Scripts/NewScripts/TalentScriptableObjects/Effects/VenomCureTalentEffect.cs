/*
 * Damage to the owner that comes from a poison token is cancelled and turned into healing,
 * followed by a notification.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class VenomCureTalentEffect : AbstractTalentEffect
{
	[TextArea]
	public LocalizedString notificationContent;

	protected override async Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
	{
		if (damageContext.damageSource is TokenInstance tokenInstance && tokenInstance.TokenEffect is PoisonTokenEffect)
		{
			damageContext.CancelDamage(TalentInstance);
			// The heal equals the token's Amount, so a poison token with Amount 3 heals 3.
			await EffectsAPI.HealCreature(TalentOwner, tokenInstance.Amount);
			await EffectsAPI.ShowDialogueMessage(notificationContent);
		}
	}
}
