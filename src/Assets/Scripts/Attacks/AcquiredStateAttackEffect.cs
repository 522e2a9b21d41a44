/*
 * Runs a status move that takes every positive, non-situational token from the target, or from the
 * closest creature when the slot is empty, and gives copies of them to the attacker before showing
 * a notification.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class AcquiredStateAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();
        var target = TargetOrClosestCreature;
        if (target == null)
        {
            return;
        }

        // FindAll builds a separate list, so removing tokens from the target inside the loop does
        // not disturb the iteration.
        List<TokenInstance> tokens =
            target.TokenInstances.FindAll(
                token =>
                    token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Positive &&
                    !token.IsSituational);
        // Nothing was taken, so no message is shown.
        if (tokens.Count == 0)
        {
            return;
        }


        foreach (TokenInstance token in tokens)
        {
            await EffectsAPI.RemoveTokenInstance(target, token);
            // The settings are cloned so the attacker's new token does not share state with the
            // removed one.
            await EffectsAPI.AddToken(AttackOwner, token.TokenData, token.Settings.Clone());
        }


        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
