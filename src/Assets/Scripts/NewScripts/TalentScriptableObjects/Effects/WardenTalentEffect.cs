/*
 * Each creature adjacent to the owner gets a situational token of tokenData with count amount
 * whenever its token list is built.
 */
using System.Collections.Generic;

public class WardenTalentEffect : AbstractTalentEffect
{
	public int amount = 1;
	public TokenScriptableObject tokenData;

	protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
	{
		if (EffectsAPI.AreCreaturesAdjacent(TalentOwner, creature))
		{
			if (creature == null)
			{
				return;
			}
			
			var token = EffectsAPI.GenerateSituationalToken(creature, tokenData, amount);
			tokenInstances.Add(token);
		}
	}
}
