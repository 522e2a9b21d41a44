/*
 * Gives creature effects one base class that implements a long list of battle-event and modifier
 * interfaces and turns each incoming call into a protected virtual hook that does nothing by
 * default. Most entry points compare the creature in the event with the abstract EffectOwner and
 * call either a "this creature" hook or an "other creature" hook, so one instance can react both
 * to its own creature and to other creatures. Priority properties forward to overridable getters
 * that return 0 unless overridden. Async hooks finish at once by default. Modifier hooks get
 * values by ref or as mutable lists and leave them unchanged unless a subclass acts. The class
 * holds no state beyond what EffectOwner returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TokenContextType = TokenContext.TokenContextType;

public abstract class AbstractEffect : IBeforeRetreatTrigger, IBeforeAttackTrigger, IReceiveDamageTrigger, IEndTurnTrigger, ICreaturePlayedTrigger,
    IKillTrigger, IAttackDamageModifier, ISpeedModifier, ITokenModifier, IHealTrigger, IAttackPriorityModifier, IAttackSelectionBlockerModifier, IDeathTrigger, IUpdateTrigger,
    IAfterUseMoveTrigger, ITameTrigger, IAfterAppliedTokenChangeTrigger, IBeforeAppliedTokenChangeTrigger, IEndBattleTrigger, ITokenAmountModifier, IAfterRetreatTrigger, IRemoveMoveTrigger,
    IBattleStart, IAfterUseItemTrigger, IUndoTrigger,ITokenForceStayAfterRetreatModifier, ILoseEffectTrigger
{
    /// <summary>
    /// Every owner split below compares the event's creature with this value using ==, so a
    /// subclass must return the same instance the event carries for the "this creature" hooks to
    /// fire.
    /// </summary>
    public abstract CreatureInstance EffectOwner { get; }
    
    /// <summary>
    /// The owner's own retreat goes to the parameterless hook; any other creature's retreat goes to
    /// the hook that is handed that creature.
    /// </summary>
    async Task IBeforeRetreatTrigger.OnBeforeRetreat(CreatureInstance creatureThatWasRetreated)
    {
        if (creatureThatWasRetreated == EffectOwner)
        {
            await OnBeforeRetreatThisCreature();
        }
        else
        {
            await OnBeforeRetreatOtherCreature(creatureThatWasRetreated);
        }
    }

    /// <summary>
    /// The explicit interface property forwards to a virtual getter, so subclasses change the
    /// ordering value by overriding GetBeforeRetreatPriority instead of re-implementing the
    /// interface.
    /// </summary>
    int IBeforeRetreatTrigger.Priority => GetBeforeRetreatPriority();

    /// <summary>
    /// Default hooks complete immediately, so a subclass overrides only the events it cares about
    /// and can skip calling the base.
    /// </summary>
    protected virtual async Task OnBeforeRetreatThisCreature()
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnBeforeRetreatOtherCreature(CreatureInstance creatureThatWasRetreated)
    {
        await Task.CompletedTask;
    }

    protected virtual int GetBeforeRetreatPriority()
    {
        return 0;
    }
    
    protected virtual int GetBeforeAttackTriggerPriority()
    {
        return 0;
    }

    int IBeforeAttackTrigger.Priority => GetBeforeAttackTriggerPriority();
    
    /// <summary>
    /// The attacker, not the target, decides which hook runs, and the caller's DamageContext is
    /// passed straight through to either hook.
    /// </summary>
    async Task IBeforeAttackTrigger.OnBeforeCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
    {
        if (creatureThatIsAttacking == EffectOwner)
        {
            await OnBeforeThisCreatureAttacks(damageContext);
        }
        else
        {
            await OnBeforeOtherCreatureAttacks(creatureThatIsAttacking, damageContext);
        }
    }
    protected virtual async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnBeforeOtherCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    
    protected virtual int GetBeforeReceivedDamageTriggerPriority()
    {
        return 0;
    }
    
    int IReceiveDamageTrigger.BeforeReceiveDamagePriority => GetBeforeReceivedDamageTriggerPriority();
    /// <summary>
    /// The split here is by damageContext.victim: a match with the owner means the owner is the one
    /// about to be hit.
    /// </summary>
    async Task IReceiveDamageTrigger.OnBeforeReceivedDamage(DamageContext damageContext)
    {
        if (damageContext.victim == EffectOwner)
        {
            await OnBeforeThisCreatureGetsDamaged(damageContext);
        }
        else
        {
            await OnBeforeOtherCreatureGetsDamaged(damageContext);
        }
    }
    
    protected virtual async Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    protected virtual async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        await Task.CompletedTask;
    }


    /// <summary>
    /// Runs the same victim-based split after the damage; only a before-phase priority is forwarded
    /// by this class.
    /// </summary>
    async Task IReceiveDamageTrigger.OnAfterReceivedDamage(DamageContext damageContext)
    {
        if (damageContext.victim == EffectOwner)
        {
            await OnAfterThisCreatureGetsDamaged(damageContext);
        }
        else
        {
            await OnAfterOtherCreatureGetsDamaged(damageContext);
        }
    }
    
    protected virtual async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    protected virtual async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    
    protected virtual int GetEndTurnPriority()
    {
        return 0;
    }
    
    int IEndTurnTrigger.Priority => GetEndTurnPriority();
    /// <summary>
    /// End of turn concerns no single creature, so there is no owner check and every effect gets
    /// the same hook.
    /// </summary>
    async Task IEndTurnTrigger.OnEndTurn()
    {
        await OnEndTurn();
    } 
    
    protected virtual async Task OnEndTurn()
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// This priority comes from GetOnPlacedPriority, whose name differs from its interface, so look
    /// for that getter when overriding.
    /// </summary>
    int ICreaturePlayedTrigger.Priority => GetOnPlacedPriority();

    protected virtual int GetOnPlacedPriority()
    {
        return 0;
    }

    /// <summary>
    /// For example, when the owner itself is played OnThisCreaturePlayed runs, and when any other
    /// creature is played OnOtherCreaturePlayed receives it.
    /// </summary>
    async Task ICreaturePlayedTrigger.OnCreaturePlayed(CreatureInstance creature)
    {
        if (creature == EffectOwner)
        {
            await OnThisCreaturePlayed();
        }
        else
        {
            await OnOtherCreaturePlayed(creature);
        }
    }

    protected virtual async Task OnThisCreaturePlayed()
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnOtherCreaturePlayed(CreatureInstance creature)
    {
        await Task.CompletedTask;
    }
    
    
    
    /// <summary>
    /// The killer is read from the damage source through TryGetSourceCreature instead of from a
    /// creature argument. A kill whose source creature equals the owner goes to
    /// OnThisCreatureKilledTarget, and every other kill goes to OnOtherCreatureKilledTarget.
    /// </summary>
    async Task IKillTrigger.OnKill(CreatureInstance killedCreature, DamageContext damageContext)
    {
        if (damageContext.damageSource.TryGetSourceCreature() == EffectOwner)
        {
            await OnThisCreatureKilledTarget(killedCreature, damageContext);
        }
        else
        {
            await OnOtherCreatureKilledTarget(killedCreature, damageContext);
        }

        // Runs for every kill after the killer-specific hook has finished, so a subclass that
        // overrides both gets two calls for one death, in this order.
        await OnAfterCreatureDies(killedCreature, damageContext);
    }

    protected virtual async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnOtherCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    
    protected virtual async Task OnAfterCreatureDies(CreatureInstance killedCreature, DamageContext damageContext)
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Split by healContext.target, in the same way as the damage dispatch.
    /// </summary>
    async Task IHealTrigger.OnAfterReceivedHeal(HealContext healContext)
    {
        if (healContext.target == EffectOwner)
        {
            await OnAfterThisCreatureGetsHealed(healContext);
        }
        else
        {
            await OnAfterOtherCreatureGetsHealed(healContext);
        }
    }

    protected virtual async Task OnAfterThisCreatureGetsHealed(HealContext healContext)
    {
        await Task.CompletedTask;
    }
    
    protected virtual async Task OnAfterOtherCreatureGetsHealed(HealContext healContext)
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// There is no owner comparison here: the out-of-battle heal always reaches the "this creature"
    /// hook, whichever creature the context targets.
    /// </summary>
    async Task IHealTrigger.OnAfterReceivedHealOutsideOfBattle(HealContext healContext)
    {
        await OnAfterThisCreatureGetsHealedOutsideOfBattle(healContext);
    }

    protected virtual async Task OnAfterThisCreatureGetsHealedOutsideOfBattle(HealContext healContext)
    {
        await Task.CompletedTask;
    }
    
    
    
    /// <summary>
    /// Fires before a death resolves, with coupDeGrace as the damage that caused it; the owner's
    /// death and other deaths reach separate hooks.
    /// </summary>
    async Task IDeathTrigger.OnBeforeDeath(CreatureInstance deadCreature, DamageContext coupDeGrace)
    {
        if (deadCreature == EffectOwner)
        {
            await OnBeforeThisCreatureDies(coupDeGrace);
        }
        else
        {
            await OnBeforeOtherCreatureDies(deadCreature, coupDeGrace);
        }
    }

    protected virtual async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await Task.CompletedTask;
    }
    
    protected virtual async Task OnBeforeOtherCreatureDies(CreatureInstance deadCreature, DamageContext coupDeGrace)
    {
        await Task.CompletedTask;
    }
    
    
    
    /// <summary>
    /// Synchronous modifier split by attack.Owner; overrides change the StatModifier they are
    /// given, and returning without touching it leaves the damage as it was.
    /// </summary>
    void IAttackDamageModifier.ModifyDamage(AttackInstance attack, StatModifier statModifier)
    {
        if (attack.Owner == EffectOwner)
        {
            ModifyThisOwnerAttackDamage(attack, statModifier);
        }
        else
        {
            ModifyOtherAttackDamage(attack, statModifier);
        }
    }

    protected virtual void ModifyThisOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
    }

    protected virtual void ModifyOtherAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
    }
    
    
    /// <summary>
    /// Unlike the other entry points this is a public method, not an explicit interface member, so
    /// it can be called on any AbstractEffect reference. Speed passes by ref to the hook, so an
    /// override doing speed += 2 turns a 5 into a 7 for the caller.
    /// </summary>
    public void ModifySpeed(CreatureInstance creature, ref int speed)
    {
        if (creature == EffectOwner)
        {
            ModifyThisOwnerSpeed(ref speed);
        }
        else
        {
            ModifyOtherCreatureSpeed(creature, ref speed);
        }
    }
    
    protected virtual void ModifyThisOwnerSpeed(ref int speed)
    {
    }

    protected virtual void ModifyOtherCreatureSpeed(CreatureInstance creature, ref int speed)
    {
    }
    
    protected virtual int GetTokenModifierPriority()
    {
        return 0;
    }

    int ITokenModifier.Priority => GetTokenModifierPriority();
    
    /// <summary>
    /// The list is passed by ref, so a hook may edit it in place or assign a whole new list, and
    /// either result reaches the caller.
    /// </summary>
    void ITokenModifier.ModifyTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        if (creature == EffectOwner)
        {
            ModifyThisCreatureTokens(ref tokenInstances);
        }
        else
        {
            ModifyOtherCreatureTokens(creature, ref tokenInstances);
        }
    }

    protected virtual void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
    }
    
    protected virtual void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
    }
    
    
    /// <summary>
    /// Priority is changed in place through ref; attacks owned by the effect's creature and attacks
    /// of other creatures go to separate hooks.
    /// </summary>
    void IAttackPriorityModifier.ModifyPriority(AttackInstance attack, ref int priority)
    {
        if (attack.Owner == EffectOwner)
        {
            ModifyThisOwnerAttackPriority(attack, ref priority);
        }
        else
        {
            ModifyOtherAttackPriority(attack, ref priority);
        }
    }
    
    protected virtual void ModifyThisOwnerAttackPriority(AttackInstance attack, ref int priority)
    {
    }
    
    protected virtual void ModifyOtherAttackPriority(AttackInstance attack, ref int priority)
    {
    }
    
    
    /// <summary>
    /// The blockers list is not passed by ref, so hooks change it by adding or removing entries,
    /// not by replacing it.
    /// </summary>
    void IAttackSelectionBlockerModifier.ModifyAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
        if (attack.Owner == EffectOwner)
        {
            ModifyThisOwnerAttackSelectionBlockers(attack, attackSelectionBlockers);
        }
        else
        {
            ModifyOtherAttackSelectionBlockers(attack, attackSelectionBlockers);
        }
    }
    
    protected virtual void ModifyThisOwnerAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
    }
    
    protected virtual void ModifyOtherAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
    }
    
    /// <summary>
    /// Update events carry no creature, so no owner split is made.
    /// </summary>
    async Task IUpdateTrigger.OnUpdate()
    {
        await OnUpdate();
    }
    protected virtual async Task OnUpdate()
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// A separate entry for updates that are delivered even off the board; it forwards to its own
    /// hook, so an effect can handle either case alone.
    /// </summary>
    async Task IUpdateTrigger.OnUpdateEvenOutsideOfBoard()
    {
        await OnUpdateEvenOutsideOfBoard();
    }
    protected virtual async Task OnUpdateEvenOutsideOfBoard()
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Dispatch is on the creature that used the move; the second condition is the exact complement
    /// of the first, so exactly one hook runs.
    /// </summary>
    async Task IAfterUseMoveTrigger.OnAfterCreatureUsedMove(CreatureInstance moveUser, AttackInstance move)
    {
        if (moveUser == EffectOwner)
        {
            await OnAfterThisCreatureUseMove(move);
        }
        else if (moveUser != EffectOwner)
        {
            await OnAfterOtherCreatureUseMove(moveUser, move);
        }
    }

    protected virtual async Task OnAfterOtherCreatureUseMove(CreatureInstance moveUser, AttackInstance move)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        await Task.CompletedTask;
    }
    
    
    /// <summary>
    /// Split by tameContext.tamedCreature, not by the creature doing the taming.
    /// </summary>
    async Task ITameTrigger.OnTameTrigger(TameContext tameContext)
    {
        if (tameContext.tamedCreature == EffectOwner)
        {
            await OnTameThisCreature(tameContext);
        }
        else
        {
            await OnTameOtherCreature(tameContext);
        }
    }

    protected virtual async Task OnTameThisCreature(TameContext tameContext)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnTameOtherCreature(TameContext tameContext)
    {
        await Task.CompletedTask;
    }
    
    
    
    /// <summary>
    /// Routing has two levels: first whether the token's target is the owner, then the change type.
    /// Only GainedAStack counts as a gain, and every other TokenContextType value goes to a Loses
    /// hook. Gain hooks also receive tokenContext.tokenInstance as a separate argument.
    /// </summary>
    async Task IAfterAppliedTokenChangeTrigger.OnAfterAppliedTokenChange(TokenContext tokenContext)
    {
        if (tokenContext.target == EffectOwner)
        {
            if (tokenContext.tokenContextType == TokenContextType.GainedAStack)
            {
                await OnAfterThisCreatureGainsToken(tokenContext, tokenContext.tokenInstance);
            }
            else
            {
                await OnAfterThisCreatureLosesToken(tokenContext);
            }
        }
        else
        {
            if (tokenContext.tokenContextType == TokenContextType.GainedAStack)
            {
                await OnAfterOtherCreatureGainsToken(tokenContext, tokenContext.tokenInstance);
            }
            else
            {
                await OnAfterOtherCreatureLosesToken(tokenContext);
            }   
        }
    }

    protected virtual async Task OnAfterThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnAfterThisCreatureLosesToken(TokenContext tokenContext)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnAfterOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnAfterOtherCreatureLosesToken(TokenContext tokenContext)
    {
        await Task.CompletedTask;
    }
    
    
    /// <summary>
    /// Uses the same two-level routing as the after-change dispatch, but runs before the change is
    /// applied.
    /// </summary>
    async Task IBeforeAppliedTokenChangeTrigger.OnBeforeAppliedTokenChange(TokenContext tokenContext)
    {
        if (tokenContext.target == EffectOwner)
        {
            if (tokenContext.tokenContextType == TokenContextType.GainedAStack)
            {
                await OnBeforeThisCreatureGainsToken(tokenContext, tokenContext.tokenInstance);
            }
            else
            {
                await OnBeforeThisCreatureLosesToken(tokenContext);
            }
        }
        else
        {
            if (tokenContext.tokenContextType == TokenContextType.GainedAStack)
            {
                await OnBeforeOtherCreatureGainsToken(tokenContext, tokenContext.tokenInstance);
            }
            else
            {
                await OnBeforeOtherCreatureLosesToken(tokenContext);
            }   
        }
    }

    protected virtual async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnBeforeThisCreatureLosesToken(TokenContext tokenContext)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnBeforeOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {

        await Task.CompletedTask;
    }

    protected virtual async Task OnBeforeOtherCreatureLosesToken(TokenContext tokenContext)
    {
        await Task.CompletedTask;
    }
    
    
    /// <summary>
    /// Battle end is global, so there is no owner check.
    /// </summary>
    async Task IEndBattleTrigger.OnEndBattle()
    {
        await OnEndBattle();
    }

    protected virtual async Task OnEndBattle()
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Battle start is global too; the BattleState is forwarded unchanged to the hook.
    /// </summary>
    async Task IBattleStart.OnBattleStart(BattleState battleState)
    {
        await OnBattleStart(battleState);
    }

    protected virtual async Task OnBattleStart(BattleState battleState)
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Ownership comes from token.Owner, not from a creature argument. Amount passes by ref, so an
    /// override doing amount *= 2 turns 3 into 6.
    /// </summary>
    void ITokenAmountModifier.ModifyTokenAmount(TokenInstance token, ref int amount)
    {
        if (token.Owner == EffectOwner)
        {
            ModifyThisOwnerTokenAmount(token, ref amount);
        }
        else
        {
            ModifyOtherTokenAmount(token, ref amount);
        }
    }
    
    protected virtual void ModifyThisOwnerTokenAmount(TokenInstance token, ref int amount)
    {
        
    }
    
    protected virtual void ModifyOtherTokenAmount(TokenInstance token, ref int amount)
    {
        
    }
    
    /// <summary>
    /// The forceStay flag passes by ref, so an override can set it either way, and a flag it leaves
    /// alone keeps the caller's value.
    /// </summary>
    void ITokenForceStayAfterRetreatModifier.ModifyForceStayAfterRetreat(TokenInstance token, ref bool forceStay)
    {
        if (token.Owner == EffectOwner)
        {
            ModifyThisOwnerTokenForceStayAfterRetreat(token, ref forceStay);
        }
        else
        {
            ModifyOtherTokenForceStayAfterRetreat(token, ref forceStay);
        }
    }
    
    protected virtual void ModifyThisOwnerTokenForceStayAfterRetreat(TokenInstance token, ref bool forceStay)
    {
        
    }
    
    protected virtual void ModifyOtherTokenForceStayAfterRetreat(TokenInstance token, ref bool forceStay)
    {
        
    }
    
    /// <summary>
    /// Split by the retreated creature, and formerPosition is handed to both hooks.
    /// </summary>
    async Task IAfterRetreatTrigger.OnAfterRetreat(CreatureInstance creatureThatWasRetreated, BattlePosition formerPosition)
    {
        if (creatureThatWasRetreated == EffectOwner)
        {
            await OnAfterRetreatThisCreature(formerPosition);
        }
        else
        {
            await OnAfterRetreatOtherCreature(creatureThatWasRetreated, formerPosition);
        }
    }

    /// <summary>
    /// Forwards to GetAfterRetreatPriority, which is separate from the before-retreat priority, so
    /// the two phases can be ordered independently.
    /// </summary>
    int IAfterRetreatTrigger.Priority => GetAfterRetreatPriority();

    protected virtual async Task OnAfterRetreatThisCreature(BattlePosition formerPosition)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnAfterRetreatOtherCreature(CreatureInstance creatureThatWasRetreated, BattlePosition formerPosition)
    {
        await Task.CompletedTask;
    }

    protected virtual int GetAfterRetreatPriority()
    {
        return 0;
    }
    
    /// <summary>
    /// Split by which creature lost the move.
    /// </summary>
    async Task IRemoveMoveTrigger.OnMoveRemovedFromCreature(CreatureInstance creature, AttackInstance move)
    {
        if (creature == EffectOwner)
        {
            await OnMoveRemovedFromThisCreature(move);
        }
        else
        {
            await OnMoveRemovedFromOtherCreature(creature, move);
        }
    }

    protected virtual async Task OnMoveRemovedFromThisCreature(AttackInstance move)
    {
        await Task.CompletedTask;
    }

    protected virtual async Task OnMoveRemovedFromOtherCreature(CreatureInstance creature, AttackInstance move)
    {
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// This method is not async and returns the hook's Task directly, so an exception that an
    /// override throws synchronously surfaces from this call itself rather than from an awaited
    /// task.
    /// </summary>
    Task IAfterUseItemTrigger.OnAfterItemUsed(CreatureInstance itemTarget, ItemInstance itemUsed)
    {
        if (itemTarget == EffectOwner)
        {
            return OnAfterItemUsedOnThisCreature(itemUsed);
        }
        else
        {
            return OnAfterItemUsedOnOtherCreature(itemTarget, itemUsed);
        }
    }

    protected virtual Task OnAfterItemUsedOnThisCreature(ItemInstance itemUsed)
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnAfterItemUsedOnOtherCreature(CreatureInstance itemTarget, ItemInstance itemUsed)
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// As with the out-of-battle heal, there is no owner check here; the item notice always goes to
    /// the single "this creature" hook.
    /// </summary>
    async Task IAfterUseItemTrigger.OnAfterItemUsedOnThisCreatureOutsideOfBattle(ItemInstance itemUsed)
    {
        await OnAfterItemUsedOnThisCreatureOutsideOfBattle(itemUsed);
    }

    protected virtual Task OnAfterItemUsedOnThisCreatureOutsideOfBattle(ItemInstance itemUsed)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Undo and redo carry no creature and return the hooks' tasks directly.
    /// </summary>
    Task IUndoTrigger.OnUndo()
    {
        return OnUndo();
    }

    protected virtual Task OnUndo()
    {
        return Task.CompletedTask;
    }
    
    Task IUndoTrigger.OnRedo()
    {
        return OnRedo();
    }

    protected virtual Task OnRedo()
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// This takes no arguments because it concerns only this effect instance losing its ability;
    /// the hook's task is awaited and passed on.
    /// </summary>
    async Task ILoseEffectTrigger.OnLoseThisAbility()
    {
        await OnLoseThisAbility();
    }

    protected virtual Task OnLoseThisAbility()
    {
        return Task.CompletedTask;
    }
}
