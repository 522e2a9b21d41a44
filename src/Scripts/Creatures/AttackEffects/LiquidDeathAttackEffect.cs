/*
 * Inflicts tokenToInflict on the target. The amount is basePoison plus the summed amount of the
 * owner's bonus tokens. The same total is written into the attack's "number" description variable
 * on every update, even off the board. OnBattleStart resets that text and re-enables updates. The
 * battle-end hook stops updates and restores the base text, so the description shows only
 * basePoison between battles.
 */
using System.Linq;
using System.Threading.Tasks;

public class LiquidDeathAttackEffect : AbstractAttackEffect, IBattleEndOutsideOfBoard
{
    //the base amount of poison on attack without considering extra amount
    public int basePoison = 3;

    // the token to inflict when attack triggers
    public TokenScriptableObject tokenToInflict;

    // the token that increases the amount of the inflicted token
    public TokenScriptableObject tokenThatIncreasesAmountOfInflictedToken;

    bool stopUpdatingCounter;

    protected override async Task OnUseAttack()
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        await PlayStatusAttackAnimation(true);

        int extraAmount = GetBonusNumber();

        // With basePoison 3 and owner tokens totalling 2 of the bonus kind, the target receives 5.
        tokenSettings.Amount = basePoison + extraAmount;
        
        await EffectsAPI.AddToken(Target, tokenToInflict, tokenSettings);
    }

    /// <summary>
    /// Adds up the amounts of every owner token whose data matches the bonus token. It returns 0
    /// when the owner has none.
    /// </summary>
    int GetBonusNumber()
    {
        int extraAmount = 0;
        foreach (var token in AttackOwner.TokenInstances.Where(x => x.TokenData == tokenThatIncreasesAmountOfInflictedToken))
        {
            extraAmount += token.Amount;
        }

        return extraAmount;
    }
    
    protected override Task OnUpdateEvenOutsideOfBoard()
    {
        if (stopUpdatingCounter)
        {
            return Task.CompletedTask;
        }
        UpdateDescriptionVariable();
        return Task.CompletedTask;
    }

    void UpdateDescriptionVariable()
    {
        // When there is no bonus, the plain base number is shown instead of a bold value.
        if (GetBonusNumber() == 0)
        {
            ResetCounter();
            return;
        }
        // With basePoison 3 and a bonus of 2, this writes "<b>5</b> " with a trailing space,
        // matching the format used by ResetCounter.
        AttackInstance.SetDescriptionVariable("number", "<b>" + (basePoison + GetBonusNumber()).ToString() + "</b> ");
    }
    
    protected override Task OnBattleStart(BattleState battleState)
    {
        ResetCounter();
        stopUpdatingCounter = false;
        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        stopUpdatingCounter = true;
        ResetCounter();
        return Task.CompletedTask;
    }

    void ResetCounter()
    {
        AttackInstance.SetDescriptionVariable("number", basePoison.ToString() + " ");
    }

    /// <summary>
    /// The base text is set as soon as the effect is initialized, so the description has a value
    /// before any update runs.
    /// </summary>
    public override void ExtraInitializeLogic()
    {
        ResetCounter();
    }
}
