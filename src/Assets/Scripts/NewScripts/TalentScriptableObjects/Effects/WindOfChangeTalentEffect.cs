/*
 * OnUpdate caches which of the owner's allies share the lowest Speed. When a creature's token list
 * is built and that creature is in the cache, one situational windOfChangeToken is added to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class WindOfChangeTalentEffect : AbstractTalentEffect
{
	public TokenScriptableObject windOfChangeToken;

	[System.NonSerialized]
	private List<CreatureInstance> alliesWithTheLowestSpeed = new List<CreatureInstance>();

	protected override Task OnUpdate()
	{
		RefreshSlowAllies();
		return Task.CompletedTask;
	}

	private void RefreshSlowAllies()
	{
		var allies = EffectsAPI.GetCreatureAllies(TalentOwner);
		// With no allies, the previous cache is kept, and Min is never called on an empty
		// sequence, where it would throw.
		if (allies.Count == 0)
		{
			return;
		}
		// Ties are all kept: allies with speeds 3, 5 and 3 yield both speed-3 creatures.
		alliesWithTheLowestSpeed = allies.Where(c => c.Speed == allies.Min(a => a.Speed)).ToList();
	}

	protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
	{
		// Restores an empty list so that Contains never runs on null.
		if (alliesWithTheLowestSpeed == null)
		{
			alliesWithTheLowestSpeed = new List<CreatureInstance>();
		}

		if (!alliesWithTheLowestSpeed.Contains(creature))
		{
			return;
		}
		
		var token = EffectsAPI.GenerateSituationalToken(creature, windOfChangeToken, 1);
		tokenInstances.Add(token);
	}
}
