/*
 * Applies every token in the list, each with the same amount and optional turn limit, either to
 * the owner or to the creature opposing it. This happens at the end of every turn and, if
 * alsoApplyTokenWhenPlaced is set, once when the owner is played. Both paths build fresh settings
 * and pick the target again each time, so a change in the opposing creature is picked up.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class MultipleTokensEndOfTurnTalentEffect : AbstractTalentEffect
{
    public enum TargetType
    {
        TalentOwner,
        /// <summary>
        /// Resolved through BattleState.GetOpposingCreature, which may return null when nothing is
        /// opposite.
        /// </summary>
        EnemyTarget
    }

    public List<TokenScriptableObject> tokens;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public TargetType targetType;
    public bool alsoApplyTokenWhenPlaced;
    /// <summary>
    /// Stack size given for each token in the list. Example: 2 tokens in the list with tokensAmount
    /// 3 give 3 of each.
    /// </summary>
    public int tokensAmount = 1;

    public LocalizedString notificationContent;

    protected override async Task OnThisCreaturePlayed()
    {
        if (!alsoApplyTokenWhenPlaced)
        {
            return;
        }

        CreatureInstance target = targetType == TargetType.TalentOwner ? TalentOwner : BattleState.GetOpposingCreature(TalentOwner);

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        // The message is skipped when there is no target, but the tokens below are still passed to
        // AddToken with that target.
        if (target != null)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        // The amount is set after the turn limit. Both settings are read only when AddToken is
        // called, so the order has no effect.
        tokenSettings.Amount = tokensAmount;

        foreach (TokenScriptableObject token in tokens)
        {
            await EffectsAPI.AddToken(target, token, tokenSettings);
        }
    }

    protected override async Task OnEndTurn()
    {
        CreatureInstance target = targetType == TargetType.TalentOwner ? TalentOwner : BattleState.GetOpposingCreature(TalentOwner);

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = tokensAmount;

        if (target != null)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        foreach (TokenScriptableObject token in tokens)
        {
            await EffectsAPI.AddToken(target, token, tokenSettings);
        }
    }
}
