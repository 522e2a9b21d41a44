/*
 * Gives the player an item each time the owner, a creature that is not player 2's, takes at least
 * 1 damage, up to maxItemsPerBattle times per battle. The killing blow also counts. usesLeft is
 * refilled at battle start and when a battle ends off the board, and its value is written into the
 * talent description each update. When the last use is spent, a disabler token is put on the owner
 * and pointed at this talent.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class ItemWhenDamagedTalentEffect : AbstractTalentEffect, IBattleEndOutsideOfBoard
{
    public VfxDataScriptableObject vfx;
    public ItemScriptableObject item;
    public int maxItemsPerBattle = 5;

    /// <summary>
    /// Remaining uses this battle. It starts at maxItemsPerBattle and only goes down through
    /// AddItem.
    /// </summary>
    [SerializeField, HideInInspector]
    private int usesLeft;

    public LocalizedString notificationContent;
    public TokenScriptableObject talentDisabler;

    protected override Task OnBattleStart(BattleState battleState)
    {
        usesLeft = maxItemsPerBattle;
        ResetCounter();
        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await AddItem(damageContext);
    }

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await AddItem(coupDeGrace);
    }

    private async Task AddItem(DamageContext damageContext)
    {
        // The checks come before the VFX, so blocked triggers play nothing and use up nothing.
        if (usesLeft < 1)
        {
            return;
        }

        if (TalentOwner.IsPlayer2Creature)
        {
            return;
        }

        // A hit reduced to 0 damage does not count as a use.
        if (damageContext.damageValue < 1)
        {
            return;
        }

        EffectsAPI.PlayVfx(vfx, TalentOwner);

        await EffectsAPI.AddItem(item);

        await EffectsAPI.ShowDialogueMessage(notificationContent);

        // Example: with the default of 5, the fifth damaging hit makes usesLeft 0 and the talent
        // is disabled straight away.
        usesLeft--;

        if (usesLeft < 1)
        {
            await DisableTalent();
        }
    }

    protected override Task OnUpdate()
    {
        // Keeps the "uses_left" placeholder in the description in step with the live counter.
        TalentInstance.SetDescriptionVariable("uses_left", usesLeft.ToString());
        return Task.CompletedTask;
    }

    private void ResetCounter()
    {
        // Writes the full maximum rather than usesLeft. Callers set usesLeft to the same value
        // first, so both show the same number.
        TalentInstance.SetDescriptionVariable("uses_left", maxItemsPerBattle.ToString());
    }

    private async Task DisableTalent()
    {
        // The token is added first, then its effect is told which talent to disable. If the cast
        // or the index fails, the error is logged and the talent stays active.
        TokenResult tokenResult = await EffectsAPI.AddToken(TalentOwner, talentDisabler);

        try
        {
            ((DisableTalentTokenEffect)tokenResult.TokensAdded[0].TokenEffect).talentToDisable = TalentInstance;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error disabling talent: {e}");
        }
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        // Same reset as OnBattleStart, for battles that end while the owner is not on the board.
        usesLeft = maxItemsPerBattle;
        ResetCounter();
        return Task.CompletedTask;
    }
}
