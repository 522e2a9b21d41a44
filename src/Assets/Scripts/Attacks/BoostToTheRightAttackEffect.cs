/*
 * Runs a status move that optionally gives the attacker its own token, then gives the ally on its
 * right a token with a visual effect. Each token has separate amount and turn-limit settings.
 */
using System.Threading.Tasks;

public class BoostToTheRightAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject tokenData;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public VfxDataScriptableObject vfx;


    public bool alsoApplyTokenToSelf;
    public TokenScriptableObject tokenToSelfData;
    public int tokenToSelfAmount = 1;
    public bool limitedNumberOfTurnsTokenToSelf;
    public int numberOfTurnsTokenToSelf;

    protected override async Task OnUseAttack()
    {
        // The ally is looked up before the animation and before the self token.
        CreatureInstance allyOnTheRight = EffectsAPI.GetAllyOnTheRight(AttackOwner);

        await PlayStatusAttackAnimation();

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = tokenAmount;

        // The self token is applied before the ally check, so it is still added when no ally
        // stands to the right.
        if (alsoApplyTokenToSelf)
        {
            TokenInstance.TokenSettings tokenSettingsToSelf = new TokenInstance.TokenSettings();
            if (limitedNumberOfTurnsTokenToSelf)
            {
                tokenSettingsToSelf.NumberOfTurnsLeft = numberOfTurnsTokenToSelf;
            }

            tokenSettingsToSelf.Amount = tokenToSelfAmount;
            await EffectsAPI.AddToken(AttackOwner, tokenToSelfData, tokenSettingsToSelf);
        }

        // Without an ally the move ends after any self token.
        if (allyOnTheRight == null) return;
        EffectsAPI.PlayVfx(vfx, allyOnTheRight);
        await EffectsAPI.AddToken(allyOnTheRight, tokenData, tokenSettings);
    }
}
