/*
 * Turns the owner's stat tokens into their opposites: attack and weak, sturdy and vulnerable,
 * speed and slow, each pair working in both directions. The swap happens in the token-modifier
 * pass, which rewrites the data of each token instance the owner holds. A separate before-gain
 * hook shows a message only when the incoming token has an opposite. Tokens with no pair are left
 * unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class InvertStatChangesTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        // We only want to notify when we invert something.
        if (GetOppositeToken(gainedToken.TokenData) == null)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }

    /// <summary>
    /// Order of this modifier among other token modifiers. The base class decides how -9 ranks
    /// against other values.
    /// </summary>
    protected override int GetTokenModifierPriority()
    {
        return -9;
    }

    /// <summary>
    /// Runs over every token instance the owner holds, both situational and regular, and changes
    /// each one in place; it does not add or remove any entries in the list.
    /// </summary>
    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        foreach (var token in tokenInstances)
        {
            if (token.IsSituational)
            {
                InvertSituationalToken(token);
            }
            else
            {
                InvertRegularToken(token);
            }
        }
    }

    private void InvertRegularToken(TokenInstance tokenInstance)
    {
        var newToken = GetOppositeToken(tokenInstance.TokenData);

        if (newToken == null)
        {
            return;
        }

        tokenInstance.SetTokenData(newToken, false);
    }

    private void InvertSituationalToken(TokenInstance tokenInstance)
    {
        var newToken = GetOppositeToken(tokenInstance.TokenData);

        if (newToken == null)
        {
            return;
        }

        tokenInstance.SetTokenData(newToken, false);
    }

    /// <summary>
    /// The pair table is rebuilt on every call, so changes to the battle config are picked up.
    /// Example: a slow token matches a pair value and returns speed, a speed token matches a key
    /// and returns slow, and any other token returns null.
    /// </summary>
    private TokenScriptableObject GetOppositeToken(TokenScriptableObject token)
    {
        Dictionary<TokenScriptableObject, TokenScriptableObject> pairs = new();

        pairs.Add(ConstantsManager.BattleConfig.attackToken, ConstantsManager.BattleConfig.weakToken);
        pairs.Add(ConstantsManager.BattleConfig.sturdyToken, ConstantsManager.BattleConfig.vulnerableToken);
        pairs.Add(ConstantsManager.BattleConfig.speedToken, ConstantsManager.BattleConfig.slowToken);

        foreach (var pair in pairs)
        {
            if (pair.Key == token)
            {
                return pair.Value;
            }
            else if (pair.Value == token)
            {
                return pair.Key;
            }
        }

        return null;
    }
}
