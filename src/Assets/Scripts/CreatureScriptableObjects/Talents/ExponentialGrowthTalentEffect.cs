/*
 * Gives the owner a growing attack token at each turn end. With the default start the amounts are
 * 1, then 2, then 3, one more each turn. The counter returns to initialAttackBonus at battle start
 * and when the battle ends outside the board. OnUpdate keeps the description's "amount" showing
 * the next bonus.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class ExponentialGrowthTalentEffect : AbstractTalentEffect, IBattleEndOutsideOfBoard
{
    public int initialAttackBonus = 1;
    int attackBonus = 1;
    public LocalizedString notificationContent;

    protected override Task OnBattleStart(BattleState battleState)
    {
        attackBonus = initialAttackBonus;
        return Task.CompletedTask;
    }

    protected override async Task OnEndTurn()
    {
        TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
        settings.Amount = attackBonus;
        await EffectsAPI.AddToken(TalentOwner, ConstantsManager.BattleConfig.attackToken, settings);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
        attackBonus++;
    }

    protected override Task OnUpdate()
    {
        TalentInstance.SetDescriptionVariable("amount", attackBonus.ToString());
        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        attackBonus = initialAttackBonus;
        return Task.CompletedTask;
    }
}
