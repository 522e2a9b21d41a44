/*
 * Stops the owner from selecting any of its own attacks while the token is present. It also keeps
 * torpidity off the owner in three ways: the token list hides torpidity tokens, an incoming
 * torpidity add is cancelled with a message, and adding sleep removes existing torpidity. At end
 * of turn the token removes itself. When DontCountDownFirstTurn is set, it stays through one end
 * of turn first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;
using TokenContextType = TokenContext.TokenContextType;

public class SleepTokenEffect : AbstractTokenEffect, IAttackSelectionBlockerModifier, IBeforeAppliedTokenChangeTrigger,
    IAfterAppliedTokenChangeTrigger, ITokenModifier
{
    public LocalizedString noTorpidityMessage;

    int ITokenModifier.Priority => 0;

    public void ModifyAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
        if (attack.Owner != TokenOwner) return;
        attackSelectionBlockers.Add(TokenInstance);
    }

    protected override async Task OnEndTurnBeforeTurnDecrease()
    {
        // Clearing the flag here also means the base countdown that follows does decrease this
        // turn. Sleep is then removed at the next end of turn.
        if (TokenInstance.DontCountDownFirstTurn)
        {
            TokenInstance.DontCountDownFirstTurn = false;
            return;
        }

        await EffectsAPI.RemoveTokenInstance(TokenOwner, TokenInstance);
    }

    async Task IBeforeAppliedTokenChangeTrigger.OnBeforeAppliedTokenChange(TokenContext tokenContext)
    {
        if (tokenContext.tokenContextType != TokenContextType.Add) return;
        if (tokenContext.target != TokenOwner) return;

        var torpidityScriptableObject = ConstantsManager.BattleConfig.torpidityToken;

        // A match on either the instance's data or the incoming scriptable object cancels the add.
        if (tokenContext.tokenInstance.TokenData == torpidityScriptableObject || tokenContext.tokenScriptableObject == torpidityScriptableObject)
        {
            tokenContext.HasBeenCancelled = true;
            await EffectsAPI.ShowDialogueMessage(noTorpidityMessage); // Show message
        }
    }

    async Task IAfterAppliedTokenChangeTrigger.OnAfterAppliedTokenChange(TokenContext tokenContext)
    {
        if (tokenContext.tokenContextType != TokenContextType.Add) return;
        if (tokenContext.target != TokenOwner) return;
        if (tokenContext.tokenInstance.TokenData != ConstantsManager.BattleConfig.sleepToken) return;

        // TorpidityTokenEFfect removes its own tokens before adding sleep, so a second removal and
        // message are skipped in that case.
        if (tokenContext.sourceThatAddedOrRemovedTheToken is TokenInstance tokenInstance &&
            tokenInstance.TokenData == ConstantsManager.BattleConfig.torpidityToken) return;

        // The message appears only when a torpidity token was actually removed.
        if ((await EffectsAPI.RemoveTokenScriptableObject(TokenOwner,
                ConstantsManager.BattleConfig.torpidityToken)).HasTokenChangeBeenMade)
        {
            await EffectsAPI.ShowDialogueMessage(noTorpidityMessage);
        }
    }

    void ITokenModifier.ModifyTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        if (creature != TokenOwner) return;

        // Torpidity tokens are filtered out of the owner's reported token list while it sleeps.
        tokenInstances.RemoveAll(t => t.TokenData == ConstantsManager.BattleConfig.torpidityToken);
    }
}
