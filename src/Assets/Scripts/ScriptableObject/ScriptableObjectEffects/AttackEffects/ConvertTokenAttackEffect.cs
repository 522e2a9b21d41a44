/*
 * Strips tokens from the chosen targets and gives back one token type in the amount removed.
 * OnUseAttack builds the target list from targetType and plays the status animation once. For each
 * target it then collects either every non-situational negative token or every non-situational
 * instance of tokenToConvert. It removes them by their token data and adds tokenToApply with the
 * summed removal count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class ConvertTokenAttackEffect : AbstractAttackEffect
{
    public enum TargetType
    {
        AttackOwner,
        OwnerEnemies,
        OwnerAllies
    }

    public enum EffectToCheckType
    {
        negativeEffects,
        specificToken
    }

    public EffectToCheckType effectToCheckType;
    public TokenScriptableObject tokenToConvert;

    public TargetType targetType;
    public TokenScriptableObject tokenToApply;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> targets = new List<CreatureInstance>();
        if (targetType == TargetType.OwnerAllies)
        {
            targets.AddRange(EffectsAPI.GetCreatureAllies(AttackOwner));
            // OwnerAllies also includes the owner itself.
            targets.Add(AttackOwner);
        }
        else if (targetType == TargetType.OwnerEnemies)
        {
            targets.AddRange(EffectsAPI.GetCreatureEnemies(AttackOwner));
        }
        else if (targetType == TargetType.AttackOwner)
        {
            targets.Add(AttackOwner);
        }

        await PlayStatusAttackAnimation();

        foreach (var target in targets)
        {
            List<TokenInstance> tokensToRemove = new List<TokenInstance>();
            if (effectToCheckType == EffectToCheckType.negativeEffects)
            {
                tokensToRemove.AddRange(
                    target.TokenInstances.FindAll(token =>
                        token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative
                        && !token.IsSituational
                    )
                );
            }
            else if (effectToCheckType == EffectToCheckType.specificToken)
            {
                tokensToRemove.AddRange(
                    target.TokenInstances.FindAll(token =>
                        token.TokenData == tokenToConvert && !token.IsSituational
                    )
                );
            }
            // A target with no matching token receives no tokenToApply at all.
            if (tokensToRemove.Count > 0)
            {
                int numberOfRemovedTokens = 0;
                foreach (TokenInstance token in tokensToRemove)
                {
                    // Removal goes through the token's data rather than the collected instance.
                    TokenResult result = await EffectsAPI.RemoveTokenScriptableObject(
                        target,
                        token.TokenData
                    );
                    // A null result counts as 0. For example, removals reporting 3 and 1 give
                    // tokenToApply an Amount of 4.
                    numberOfRemovedTokens += result?.AmountOfTokensRemoved ?? 0;
                }

                TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
                settings.Amount = numberOfRemovedTokens;
                await EffectsAPI.AddToken(target, tokenToApply, settings);
            }
        }
    }
}
