/*
 * Runs the base attack, then removes each positive token type from the target and shows a message
 * if any removal took effect.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class SilenceAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject tokenData;

    private bool needToShowMessage;

    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        needToShowMessage = false;

        if (Target != null)
        {
            var targetPositiveTokens = Target.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Positive);
            foreach (var token in targetPositiveTokens)
            {
                // Removal goes by token data rather than by instance; only a nonzero removed
                // amount sets the message flag.
                var removeTokenResult = await EffectsAPI.RemoveTokenScriptableObject(Target, token.TokenData);
                if (removeTokenResult.AmountOfTokensRemoved > 0)
                {
                    needToShowMessage = true;
                }
            }
        }

        if (needToShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
