/*
 * Provides the shared base for attack effects. Initialize binds the effect to an AttackInstance
 * and builds its EffectsAPI. UseAttack then records the chosen target slot, spends a limited use
 * and runs OnUseAttack, whose default deals the attack's damage to that slot. All damage goes
 * through DamageSlot, which wraps the value in a DamageContext and passes it to the battle
 * manager's attack sequence. Through its two interfaces the effect also adjusts attack damage and
 * reacts after moves, routing each case to overridable hooks. Initialize has to run first, since
 * most properties read the bound attack instance and the target exists only after UseAttack.
 */
using System.Threading.Tasks;
using Sirenix.Serialization;
using UnityEngine;

public abstract class AbstractAttackEffect : AbstractEffect, IAttackDamageModifier, IAfterUseMoveTrigger
{
    public override CreatureInstance EffectOwner => AttackOwner;

    /// <summary>
    /// Each step is null-conditional, so this is null when the attack has no owner or the owner has
    /// no player state; ModifyDamage relies on that to skip work outside a battle.
    /// </summary>
    protected BattleState BattleState => attackInstance?.Owner?.CurrentPlayerState?.BattleState;

    protected EffectsAPI EffectsAPI { get; private set; }

    protected AttackInstance AttackInstance => attackInstance;
    protected CreatureInstance AttackOwner => attackInstance.Owner;
    protected PlayerState AttackOwnerPlayerState => BattleState?.GetCreaturePlayerState(AttackOwner);
    protected CreatureInstance Target => _targetPosition.GetCreature();
    /// <summary>
    /// When the target slot is empty, for example after its creature died, this falls back to the
    /// nearest occupied position and returns null only if none is found.
    /// </summary>
    public CreatureInstance TargetOrClosestCreature
    {
        get
        {
            CreatureInstance creature = _targetPosition.GetCreature();
            if (creature == null)
            {
                var closest = BattleState.GetClosestPositionThatHasACreature(_targetPosition);
                if (closest == null) return null;
                creature = closest.GetCreature();
            }

            return creature;
        }
    }

    protected BattlePosition TargetPosition => _targetPosition;

    /// <summary>
    /// Both runtime fields are NonSerialized, so a copy made by Clone starts without a target or
    /// attack and needs Initialize and UseAttack again.
    /// </summary>
    [System.NonSerialized] private BattlePosition _targetPosition;

    [System.NonSerialized] private AttackInstance attackInstance;


    public void Initialize(AttackInstance attackInstance)
    {
        this.attackInstance = attackInstance;
        this.EffectsAPI = new EffectsAPI(attackInstance);
        ExtraInitializeLogic();
    }

    /// <summary>
    /// The target is stored before OnUseAttack runs so that overrides can read Target and
    /// TargetPosition; the use is spent even if OnUseAttack returns early.
    /// </summary>
    public async Task UseAttack(BattlePosition targetPosition)
    {
        _targetPosition = targetPosition;
        CountDownLimitedUse();
        await OnUseAttack();
    }

    protected async Task DamageTarget()
    {
        await DamageSlot(_targetPosition, GetDamage());
    }

    protected async Task DamageSpecificCreature(CreatureInstance creature, int damageAmount)
    {
        await DamageSlot(new BattlePosition(creature), damageAmount);
    }

    protected virtual async Task OnUseAttack()
    {
        await DamageTarget();
    }

    protected virtual void CountDownLimitedUse()
    {
        if (attackInstance.IsLimitedUse)
        {
            attackInstance.CurrentNumberOfUses--;
        }
    }

    protected async Task PlayStatusAttackAnimation(bool playTargetVfx = true)
    {
        if (attackInstance.AttackData.StatusVfx != null)
        {
            EffectsAPI.PlayVfx(attackInstance.AttackData.StatusVfx, AttackOwner);
        }


        await BattleState.BattleManager.boardDisplayManager.PlayStatusAttackAnimation(AttackOwner, AttackInstance);
        if (playTargetVfx && attackInstance.AttackData.TargetVfx != null)
        {
            EffectsAPI.PlayVfx(attackInstance.AttackData.TargetVfx, TargetOrClosestCreature);
        }
    }


    /// <summary>
    /// The victim is read from the slot at call time and may be null for an empty slot. The context
    /// is returned after the sequence, so callers see the damage value as triggers left it.
    /// </summary>
    protected async Task<DamageContext> DamageSlot(BattlePosition battlePosition, int damageAmount)
    {
        DamageContext context = GetDamageContext(battlePosition.GetCreature(), damageAmount);
        await BattleState.BattleManager.StartCreatureAttackSequence(
            battlePosition,
            context,
            AttackOwner,
            AttackInstance);
        return context;
    }

    protected DamageContext GetDamageContext(CreatureInstance victim, int damageValue)
    {
        return new DamageContext(victim, damageValue, attackInstance);
    }

    protected virtual int GetDamage()
    {
        return attackInstance.AttackDamage;
    }

    /// <summary>
    /// Selection is allowed only while the attack's blocker list is empty.
    /// </summary>
    public virtual bool CanSelectAttack()
    {
        return AttackInstance.AttackSelectionBlockers.Count == 0;
    }

    #region Helpers

    protected PlayerState GetAttackerPlayerState() => BattleState?.GetCreaturePlayerState(AttackOwner);

    #endregion Helpers

    #region Modifiers

    /// <summary>
    /// Every call reaches exactly one of the owner or other-attack hooks. When the attack is this
    /// effect's own, ModifyThisAttackDamage also runs afterwards, and any exception it throws is
    /// caught and ignored so the modifier pass carries on.
    /// </summary>
    void IAttackDamageModifier.ModifyDamage(AttackInstance attack, StatModifier statModifier)
    {
        if (BattleState == null) return;
        if (attack.Owner == EffectOwner)
        {
            ModifyThisOwnerAttackDamage(attack, statModifier);
        }
        else
        {
            ModifyOtherAttackDamage(attack, statModifier);
        }

        if (attack == attackInstance)
        {
            try
            {
                ModifyThisAttackDamage(statModifier);
            }
            catch (System.Exception)
            {
            }
        }
    }

    protected virtual void ModifyThisAttackDamage(StatModifier statModifier)
    {
    }

    #endregion Modifiers


    #region Triggers

    /// <summary>
    /// The owner's moves go to the owner hooks, with OnAfterThisCreatureUseThisMove reserved for
    /// this attack; moves by other creatures go to OnAfterOtherCreatureUseMove.
    /// </summary>
    async Task IAfterUseMoveTrigger.OnAfterCreatureUsedMove(CreatureInstance moveUser, AttackInstance move)
    {
        if (moveUser == EffectOwner)
        {
            if (move == AttackInstance)
            {
                await OnAfterThisCreatureUseThisMove();
            }


            else
            {
                await OnAfterThisCreatureUseMove(move);
            }


            await OnAfterThisCreatureUseMove(move);
        }
        else if (moveUser != EffectOwner)
        {
            await OnAfterOtherCreatureUseMove(moveUser, move);
        }
    }

    protected virtual async Task OnAfterThisCreatureUseThisMove()
    {
        await Task.CompletedTask;
    }

    #endregion Triggers


    #region Lifecycle

    public virtual void OnAfterDeserialize()
    {
    }

    /// <summary>
    /// This runs at the end of Initialize, after attackInstance and EffectsAPI are set, so
    /// overrides may use both.
    /// </summary>
    public virtual void ExtraInitializeLogic()
    {
    }

    /// <summary>
    /// Makes a deep copy by serializing to Odin's binary format and reading it back, so the clone
    /// has its own copies of the serialized fields.
    /// </summary>
    public virtual AbstractAttackEffect Clone()
    {
        return SerializationUtility.DeserializeValue<AbstractAttackEffect>(
            SerializationUtility.SerializeValue(this, DataFormat.Binary),
            DataFormat.Binary);
    }

    #endregion Lifecycle
}
