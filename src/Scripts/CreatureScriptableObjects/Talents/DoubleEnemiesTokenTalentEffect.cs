/*
 * Doubles the amount of tokenToDouble whenever an enemy of the owner gains it, provided the token
 * is visible and stackable. The before-gain hook only shows the message; the doubling itself
 * happens in ModifyOtherTokenAmount, which applies the same enemy and token checks.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class DoubleEnemiesTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToDouble;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        if (!EffectsAPI.GetCreatureEnemies(TalentOwner).Contains(gainedToken.Owner))
        {
            return;
        }

        if(ShouldBeDoubled(gainedToken.TokenData))
        {
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }

    private bool ShouldBeDoubled(TokenScriptableObject token)
    {
        if (token.IsInvisible)
        {
            return false;
        }

        if (!token.IsStackable)
        {
            return false;
        }

        if (token != tokenToDouble)
        {
            return false;
        }

        return true;
    }

    protected override void ModifyOtherTokenAmount(TokenInstance token, ref int amount)
    {
        if (!EffectsAPI.GetCreatureEnemies(TalentOwner).Contains(token.Owner))
        {
            return;
        }

        if(ShouldBeDoubled(token.TokenData))
        {
            // Example: a gain of 3 becomes 6; the multiplier here is fixed at 2, not configurable.
            amount *= 2;
        }
    }
}
