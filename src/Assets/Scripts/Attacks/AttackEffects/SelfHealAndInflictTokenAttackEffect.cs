/*
 * Heals the owner, then adds a token stack to the owner or to the attack's target, as targetType
 * chooses.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class SelfHealAndInflictTokenAttackEffect : AbstractAttackEffect
{
	public enum TargetType
	{
		AttackOwner,
		EnemyTarget
	}

	public int selfHealAmount = 1;

	public TokenScriptableObject token;

    public TargetType targetType;

    public bool limitedNumberOfTurns = false;

    public int numberOfTurns = 1;

    public int tokenAmount = 1;

	protected override async Task OnUseAttack()
	{
        // Only status moves play the status animation here.
        if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Status)
        {
            await PlayStatusAttackAnimation(true);
        }

        // A heal amount of zero or less skips healing.
        if (selfHealAmount > 0)
		{
			await EffectsAPI.HealCreature(AttackOwner, selfHealAmount);
		}

		TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
		// When turns are not limited, NumberOfTurnsLeft keeps the default from the new settings
		// object.
		if (limitedNumberOfTurns)
		{
			tokenSettings.NumberOfTurnsLeft = numberOfTurns;
		}
		tokenSettings.Amount = tokenAmount;

		_ = await EffectsAPI.AddToken(targetType == TargetType.AttackOwner ? AttackOwner : Target, token, tokenSettings);
	}
}
