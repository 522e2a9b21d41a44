/*
 * Base class for token effects that routes stat and end-of-turn hooks to the creature holding the
 * token. Initialize must run first: it binds the TokenInstance, builds the EffectsAPI, and only
 * then calls the ExtraInitializeLogic hook. Damage and speed calls are split by owner and passed
 * to virtual hooks that subclasses override. At end of turn, the before-hook runs first, then the
 * turn count is decreased. The token is removed when the count reaches zero; otherwise the
 * after-hook runs. While any creature on the board has a usable talent equal to
 * BattleConfig.theWorldTalent, both the countdown and the removal are suspended.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

[System.Serializable]
public abstract class AbstractTokenEffect : IAttackDamageModifier, ISpeedModifier, IEndTurnTrigger
{
    /// <summary>
    /// Excluded from serialization and set only by Initialize, so TokenOwner and TokenInstance fail
    /// until it has run.
    /// </summary>
    [System.NonSerialized] private TokenInstance tokenInstance;
    public CreatureInstance TokenOwner => tokenInstance.Owner;
    protected TokenInstance TokenInstance => tokenInstance;
    protected EffectsAPI EffectsAPI { get; private set; }

    /// <summary>
    /// Returns false as soon as any creature on the board holds a talent matching theWorldTalent
    /// that CanUseTalent allows.
    /// </summary>
    private bool BossCanCountDownTurn()
    {
        var anyBoss = TokenInstance.Owner.CurrentPlayerState.BattleState.GetAllBoardCreatures()
            .Any(x => x.TalentInstances.Any(talent =>
                talent.TalentData == ConstantsManager.BattleConfig.theWorldTalent &&
                talent.CanUseTalent));
        if (anyBoss) return false;
        return true;
    }
    /// <summary>
    /// Fields are assigned before ExtraInitializeLogic so overrides can already use TokenOwner and
    /// EffectsAPI.
    /// </summary>
    public void Initialize(TokenInstance tokenInstance)
    {
        this.tokenInstance = tokenInstance;
        EffectsAPI = new EffectsAPI(tokenInstance);
        ExtraInitializeLogic();
    }

    public void ModifyDamage(AttackInstance attack, StatModifier statModifier)
    {
        if (attack.Owner == TokenOwner)
            ModifyOwnerAttackDamage(attack, statModifier);
        else
            ModifyOtherAttackDamage(attack, statModifier);
    }

    protected virtual void ModifyOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
    }

    protected virtual void ModifyOtherAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
    }

    public void ModifySpeed(CreatureInstance creature, ref int speed)
    {
        if (creature == TokenOwner)
        {
            ModifyOwnerSpeed(ref speed);
        }
    }

    protected virtual void ModifyOwnerSpeed(ref int speed)
    {
    }

    #region IEndTurnTrigger

    /// <summary>
    /// With DontCountDownFirstTurn set and 2 turns left, the first end of turn only clears the
    /// flag. The next end of turn leaves 1 turn. The one after that leaves 0, and the token is
    /// removed.
    /// </summary>
    private void DecreaseNumberOfTurns()
    {
        if (tokenInstance.DontCountDownFirstTurn)
        {
            tokenInstance.DontCountDownFirstTurn = false;
            return;
        }

        if(BossCanCountDownTurn()) tokenInstance.NumberOfTurnsLeft--;
    }
    
    int IEndTurnTrigger.Priority => GetEndTurnPriority();

    protected virtual int GetEndTurnPriority() => 0;

    /// <summary>
    /// Starting from 1 turn left, the count drops to 0, the token is removed and the after-hook is
    /// skipped. A negative count is never decreased and never triggers removal.
    /// </summary>
    async Task IEndTurnTrigger.OnEndTurn()
    {
        await OnEndTurnBeforeTurnDecrease();

        if (tokenInstance.NumberOfTurnsLeft > 0) DecreaseNumberOfTurns();

        if (tokenInstance.NumberOfTurnsLeft == 0 && BossCanCountDownTurn())
            await EffectsAPI.RemoveTokenInstance(TokenOwner, tokenInstance);
        else
            await OnEndTurnAfterTurnDecrease();
    }

    protected virtual Task OnEndTurnAfterTurnDecrease()
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnEndTurnBeforeTurnDecrease()
    {
        return Task.CompletedTask;
    }

    #endregion


    public virtual void ExtraInitializeLogic()
    {
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares tokenInstance, EffectsAPI and any reference
    /// fields until Initialize is called on it.
    /// </summary>
    public virtual AbstractTokenEffect Clone()
    {
        return (AbstractTokenEffect)MemberwiseClone();
    }
}
