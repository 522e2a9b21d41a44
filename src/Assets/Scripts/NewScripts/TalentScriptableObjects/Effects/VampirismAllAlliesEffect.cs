/*
 * Heals an allied attacker, the talent owner included, by healAmount whenever it deals positive
 * damage to another creature and the damage does not come from a token. OnUpdate rebuilds the
 * cached allies list that the damage hook reads, so the hook only sees allies as of the latest
 * update. Both heal hooks pass through ShowMessageIfNeeded, which shows the notification only for
 * heals sourced from this talent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class VampirismAllAlliesEffect : AbstractTalentEffect
{
	public int healAmount = 1;
	[TextArea]
	public LocalizedString notificationContentForAlly;
	[TextArea]
	public LocalizedString notificationContentForSelf;

	[System.NonSerialized]
	private List<CreatureInstance> allies = new List<CreatureInstance>();

	protected override Task OnUpdate()
	{
		// The cached list is replaced here, and the owner is appended only when absent so that its
		// own hits also heal without adding a duplicate entry.
		allies = EffectsAPI.GetCreatureAllies(TalentOwner);
		if (!allies.Contains(TalentOwner))
		{
			allies.Add(TalentOwner);
		}
		return Task.CompletedTask;
	}
	
	protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
	{
		if (!allies.Contains(damageContext.damageSource.TryGetSourceCreature()))
		{
			return;
		}

		// Token-sourced damage is excluded, even when the token belongs to an ally.
		if (damageContext.damageSource is TokenInstance)
		{
			return;
		}

		// A hit that dealt 0 damage heals nothing.
		if (damageContext.damageValue > 0)
		{
			await EffectsAPI.HealCreature(damageContext.damageSource.TryGetSourceCreature(), healAmount);
		}
	}
	
	protected override async Task OnAfterThisCreatureGetsHealed(HealContext healContext)
	{
		await ShowMessageIfNeeded(healContext);
	}

	protected override async Task OnAfterOtherCreatureGetsHealed(HealContext healContext)
	{
		await ShowMessageIfNeeded(healContext);
	}
	
	private async Task ShowMessageIfNeeded(HealContext healContext)
	{
		// Heals from any other source are ignored here.
		if (healContext.healingSource == TalentInstance)
		{
			await EffectsAPI.ShowDialogueMessage(notificationContentForAlly);
		}
	}
}
