/*
 * Shares the owner's positive tokens with every ally, then retreats the owner to the discard pile
 * at the end of the turn. The shouldRetreat flag links the attack to the end-turn handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class PartingGiftAttackEffect : AbstractAttackEffect, IEndTurnTrigger
{
    public LocalizedString notificationContent;
    public LocalizedString retreatMessage;
    bool shouldRetreat;

    protected override async Task OnUseAttack()
    {
        shouldRetreat = false;
        
        await PlayStatusAttackAnimation(true);
        // Only positive tokens that are neither situational nor invisible are shared.
        List<TokenInstance> positiveTokens = AttackOwner.TokenInstances.FindAll(token => token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Positive && !token.IsSituational && !token.IsInvisible);
        List<CreatureInstance> allies = EffectsAPI.GetCreatureAllies(AttackOwner);
        if (allies.Count > 0 && positiveTokens.Count > 0)
        {
            foreach (var ally in allies)
            {
                foreach (var positiveToken in positiveTokens)
                {
                    // Each ally receives every qualifying token, using a Clone of the token's
                    // settings.
                    await EffectsAPI.AddToken(ally, positiveToken.TokenData, positiveToken.Settings.Clone());
                }
            }
        }
        // The flag is set even if nothing was shared, so using this attack always leads to a
        // retreat at turn end.
        shouldRetreat = true;
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    protected override async Task OnEndTurn()
    {
        if (!shouldRetreat)
            return;
        
        // The flag is cleared before the awaited calls, so the retreat happens once for each use.
        shouldRetreat = false;
        await EffectsAPI.ShowDialogueMessage(retreatMessage);
        await EffectsAPI.RetreatToDiscardPile(AttackOwner, false);

    }
}
