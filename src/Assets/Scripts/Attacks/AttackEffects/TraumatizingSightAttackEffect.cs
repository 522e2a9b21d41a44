/*
 * Kills its own owner first, then plays a visual effect on the attack's target and adds a token
 * stack to it.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TraumatizingSightAttackEffect : AbstractAttackEffect
{
    public int tokenAmount = 1;

    public TokenScriptableObject tokenData;

    public bool limitedNumberOfTurns;

    public int numberOfTurns;

    public LocalizedString notificationContent;
    
    public VfxDataScriptableObject vfx;

    protected override async Task OnUseAttack()
	{
		await PlayStatusAttackAnimation(true);
		await EffectsAPI.InstantKillCreature(AttackOwner);
		TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
		// NumberOfTurnsLeft is set only when limitedNumberOfTurns is on; otherwise the settings
		// keep their default.
		if (limitedNumberOfTurns)
		{
			tokenSettings.NumberOfTurnsLeft = numberOfTurns;
		}

		tokenSettings.Amount = tokenAmount;
		EffectsAPI.PlayVfx(vfx, Target);
		_ = await EffectsAPI.AddToken(Target, tokenData, tokenSettings);
	}
}
