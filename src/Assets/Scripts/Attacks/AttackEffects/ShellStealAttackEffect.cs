/*
 * Moves every armor token instance from the target, or from the closest creature, to the attack
 * owner, giving each a clone of its settings. A message is shown if anything moved, and the base
 * behaviour runs last.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class ShellStealAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

	protected override async Task OnUseAttack()
	{
        bool showMessage = false;
        var target = TargetOrClosestCreature;
        // With no target this list is null; the target null check below guards the Count access.
        var targetArmorTokens = target?.TokenInstances.FindAll(token => token.TokenData == ConstantsManager.BattleConfig.armorToken);
        if (target != null && targetArmorTokens.Count > 0)
        {
            await PlayStatusAttackAnimation(true);
            foreach (var token in targetArmorTokens)
            {
                await EffectsAPI.RemoveTokenInstance(target, token);
                await EffectsAPI.AddToken(AttackOwner, token.TokenData, token.Settings.Clone());
                showMessage = true;
            }
        }
        if (showMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            showMessage = false;
        }
		// The base behaviour runs only after the armor has moved.
		await base.OnUseAttack();
	}
}
