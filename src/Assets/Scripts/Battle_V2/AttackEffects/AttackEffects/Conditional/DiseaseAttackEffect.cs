/*
 * Inflicts a configured token on the target with an amount of basePoison plus a bonus taken from
 * OppressionAttackEffect.GetExtraDamage. It keeps the attack's "number" description variable in
 * step with that total on initialization, at battle start and on each update.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DiseaseAttackEffect : AbstractAttackEffect, IUpdateTrigger, IEndBattleTrigger
{
    public TokenScriptableObject tokenToInflict;

    public int basePoison = 3;

    protected override async Task OnUseAttack()
    {
        var settings = new TokenInstance.TokenSettings();
        
        await PlayStatusAttackAnimation(true);
        
        var bonusNumber = GetBonusNumber();
        // E.g. basePoison 3 and a bonus of 2 give an amount of 5.
        settings.Amount = basePoison + bonusNumber;
        await EffectsAPI.AddToken(Target, tokenToInflict, settings);
    }

    private int GetBonusNumber()
    {
        return OppressionAttackEffect.GetExtraDamage();
    }

    Task IUpdateTrigger.OnUpdate()
    {
        UpdateDescriptionVariable();
        
        return Task.CompletedTask;
    }

    private void UpdateDescriptionVariable()
    {
        // With no bonus the plain base is shown; with one, the total is wrapped in bold tags, e.g.
        // "<b>5</b>".
        if (GetBonusNumber() == 0)
        {
            AttackInstance.SetDescriptionVariable("number", basePoison.ToString());
        }
        else
        {
            AttackInstance.SetDescriptionVariable("number", $"<b>{(basePoison + GetBonusNumber()).ToString()}</b>");
        }
    }

    protected override Task OnBattleStart(BattleState battleState)
    {
        UpdateDescriptionVariable();
        return Task.CompletedTask;
    }

    public override void ExtraInitializeLogic()
    {
        UpdateDescriptionVariable();
    }
}
