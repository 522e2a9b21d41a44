/*
 * Swaps two token types on every creature on the board: each creature's sourceToken stacks become
 * targetToken stacks and its targetToken stacks become sourceToken stacks, with amounts kept. Both
 * types are removed before either is added, so newly added tokens are not caught by the second
 * removal. A single message is shown at the end if any creature held either token.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ReplaceBoardTokensAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject sourceToken;

    public TokenScriptableObject targetToken;

    public UnityEngine.Localization.LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        var tokenSettings = new TokenInstance.TokenSettings();
        bool shouldShowNotification = false;
        await PlayStatusAttackAnimation(true);
        foreach (var creature in BattleState.GetAllBoardCreatures())
        {
            int numberOfRemovedSourceTokens = 0;
            // A null removal result is treated as zero tokens removed.
            var resultSource = await EffectsAPI.RemoveTokenScriptableObject(creature, sourceToken);
            if (resultSource != null)
            {
                numberOfRemovedSourceTokens = resultSource.AmountOfTokensRemoved;
            }

            int numberOfRemovedTargetTokens = 0;
            var resultTarget = await EffectsAPI.RemoveTokenScriptableObject(creature, targetToken);
            if (resultTarget != null)
            {
                numberOfRemovedTargetTokens = resultTarget.AmountOfTokensRemoved;
            }

            if (numberOfRemovedSourceTokens > 0)
            {
                // One settings object is reused, so Amount is set just before each add; a creature
                // with 2 source and 5 target tokens ends with 2 target and 5 source.
                tokenSettings.Amount = numberOfRemovedSourceTokens;
                _ = await EffectsAPI.AddToken(creature, targetToken, tokenSettings);
            }

            if (numberOfRemovedTargetTokens > 0)
            {
                tokenSettings.Amount = numberOfRemovedTargetTokens;
                _ = await EffectsAPI.AddToken(creature, sourceToken, tokenSettings);
            }

            if (numberOfRemovedTargetTokens > 0 || numberOfRemovedSourceTokens > 0)
            {
                shouldShowNotification = true;
            }
        }

        if (shouldShowNotification)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
