/*
 * Reacts whenever any creature, the owner included, gains tokenToCheck, by giving tokenToGive to
 * either the owner or the creature that gained it. ApplyTokenIfNeeded filters by the enemy and
 * opposing-enemy options and skips situational tokens and tokens added by this talent instance. It
 * sizes the new token from fixedAmount or the gained amount, and queues a message only if AddToken
 * reports something added.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenWhenCreatureGetsTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToCheck;
    public bool onlyCheckEnemies;
    public bool onlyCheckOpposingEnemy;
    public TokenScriptableObject tokenToGive;
    public bool giveFixedAmountOfToken;
    public int fixedAmount = 2;
    public bool limitedNumberOfTurns;
    public int numberOfTurns = 1;
    public enum TargetType
    {
        TalentOwner,
        CreatureThatReceivedTokenToCheck
    }

    public TargetType targetType;

    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await ApplyTokenIfNeeded(tokenContext, gainedToken);
    }

    protected override async Task OnAfterThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await ApplyTokenIfNeeded(tokenContext, gainedToken);
    }

    private async Task ApplyTokenIfNeeded (TokenContext tokenContext, TokenInstance gainedToken)
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        if(onlyCheckEnemies)
        {
            if (!EffectsAPI.GetCreatureEnemies(TalentOwner).Contains(gainedToken.Owner))
                return;
        }

        // When both filters are on, the token's owner must be in the enemy list and also be the
        // opposing enemy.
        if (onlyCheckOpposingEnemy)
        {
            if (EffectsAPI.GetOpposingEnemy(TalentOwner) != gainedToken.Owner)
                return;
        }

        // Situational tokens never trigger a grant, whichever creature holds them.
        if(gainedToken.IsSituational)
        {
            return;
        }

        //The source of the token was this talent instance, so return to avoid infinite loop.
        if (tokenContext.sourceThatAddedOrRemovedTheToken == TalentInstance)
            return;

        // Only an exact match on token data counts; other tokens gained by the same creature are
        // ignored.
        if (gainedToken.TokenData == tokenToCheck)
        {
            bool showMessage = false;

            if(giveFixedAmountOfToken)
            {
                tokenSettings.Amount = fixedAmount;
            }
            else
            {
                // Example: an enemy gains 3 of tokenToCheck. Without the fixed option the target
                // gets 3 of tokenToGive; with it, the target gets fixedAmount, which is 2 by
                // default.
                tokenSettings.Amount = gainedToken.Amount;
            }

            if (limitedNumberOfTurns)
            {
                tokenSettings.NumberOfTurnsLeft = numberOfTurns;
            }

            // CreatureThatReceivedTokenToCheck targets gainedToken.Owner, which may be the owner
            // itself when the owner gained the token.
            var tokenAmountAdded = await EffectsAPI.AddToken(targetType == TargetType.TalentOwner ? TalentOwner : gainedToken.Owner, tokenToGive, tokenSettings);
            if (tokenAmountAdded.AmountOfTokensAdded > 0)
            {
                showMessage = true;
            }

            if (showMessage)
            {
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
            }
        }
    }
}
