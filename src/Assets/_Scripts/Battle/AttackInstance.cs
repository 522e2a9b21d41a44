/*
 * Per-creature copy of a move. It wraps the shared AttackScriptableObject and adds its own state:
 * a cloned effect, a fresh unique id, remaining uses, the mutation flag, description variables and
 * a non-serialized owner. Damage, priority and selection blockers are not stored. They are
 * recomputed on every read from the modifiers that the owner's battle manager reports, and fall
 * back to the base data when there is no owner or battle. Clone and AttackInstanceSnapshot both
 * copy the effect and the variable dictionary, then initialize the effect with the target
 * instance. The snapshot keeps neither the attack data nor the id, so it is restored onto the same
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class AttackInstance : IEffectSource, IKeywordable
{
    [SerializeField]
    private AttackScriptableObject attackData;

    [SerializeField]
    private AbstractAttackEffect attackEffect;

    [SerializeField]
    private string uniqueId;

    [SerializeField]
    private int currentNumberOfUses;

    [SerializeField]
    private bool isFromMutation;

    [SerializeField]
    private Dictionary<string, string> descriptionVariables = new Dictionary<string, string>();

    /// <summary>
    /// Not serialized: after loading it stays null until RefreshAttackProperties sets it, and until
    /// then every modifier-based value uses the base data only.
    /// </summary>
    [NonSerialized]
    private CreatureInstance owner;

    public AttackInstance(AttackScriptableObject attackData, CreatureInstance owner = null, bool isFromMutation = false)
    {
        this.attackData = attackData;
        uniqueId = Guid.NewGuid().ToString();
        // A new instance starts with all of its uses.
        currentNumberOfUses = attackData.NumberOfUses;
        // Cloned so that effect state is kept per instance and never written into the shared
        // asset.
        attackEffect = attackData.attackEffect?.Clone();
        RefreshAttackProperties(owner, isFromMutation);
    }

    public AttackScriptableObject AttackData => attackData;
    public AbstractAttackEffect AttackEffect => attackEffect;
    public CreatureInstance Owner => owner;
    public string UniqueId => uniqueId;
    public bool IsFromMutation => isFromMutation;
    public string AttackName => attackData.AttackName;
    public AttackScriptableObject.AttackType MoveType => attackData.MoveType;
    public bool IsLimitedUse => attackData.IsLimitedUse;
    public int MaxNumberOfUses => attackData.NumberOfUses;
    public int BaseAttackDamage => attackData.AttackDamage;

    public int CurrentNumberOfUses
    {
        get => currentNumberOfUses;
        set => currentNumberOfUses = value;
    }

    /// <summary>
    /// Null when any link is missing, which turns off every modifier loop below.
    /// </summary>
    private BattleManager BattleManager => owner?.CurrentPlayerState?.BattleState?.BattleManager;

    public int AttackDamage
    {
        get
        {
            StatModifier statModifier = GetAttackStatModifier(true);
            // Example: base 5, modifiers adding +2 and -10, clamped malus max(-10, -(5+2)) = -7,
            // giving 5 + 2 - 7 = 0.
            return BaseAttackDamage + statModifier.Bonus + statModifier.Malus;
        }
    }

    public int AttackPriority
    {
        get
        {
            // Each modifier gets the value left by the ones before it, by ref, so their effects
            // chain in the order the board returns them.
            int priority = attackData.AttackPriority;
            if (BattleManager != null)
            {
                foreach (IAttackPriorityModifier modifier in BattleManager.GetAllTriggersInBoard<IAttackPriorityModifier>())
                {
                    modifier.ModifyPriority(this, ref priority);
                }
            }

            return priority;
        }
    }

    // What keeps this move from being chosen this frame (sleep, a disabled move, its own condition...)
    public List<IEffectSource> AttackSelectionBlockers
    {
        get
        {
            // Built fresh on each read; each modifier adds its own sources to it.
            List<IEffectSource> blockers = new List<IEffectSource>();
            if (BattleManager != null)
            {
                foreach (IAttackSelectionBlockerModifier modifier in BattleManager.CurrentFrameAttackSelectionBlockerModifiers)
                {
                    modifier.ModifyAttackSelectionBlockers(this, blockers);
                }
            }

            return blockers;
        }
    }

    /// <summary>
    /// A limited move with 0 uses is never selectable. When the move has an effect, CanSelectAttack
    /// alone decides and the blocker list is not read here; without an effect, any blocker makes
    /// the move unselectable.
    /// </summary>
    public bool CanBeSelected =>
        (!IsLimitedUse || currentNumberOfUses > 0) && (attackEffect?.CanSelectAttack() ?? AttackSelectionBlockers.Count == 0);

    public StatModifier GetAttackStatModifier(bool returnClampedValue = false)
    {
        StatModifier statModifier = new StatModifier();
        if (BattleManager != null)
        {
            foreach (IAttackDamageModifier modifier in BattleManager.CurrentFrameAttackDamageModifiers)
            {
                modifier.ModifyDamage(this, statModifier);
            }
        }

        // Left unclamped unless asked, so callers see the summed malus even when it exceeds the
        // stat.
        if (returnClampedValue)
            statModifier.ClampMalus(BaseAttackDamage);

        return statModifier;
    }

    public int GetAttackDamageBonus(StatModifier statModifier) => statModifier.Bonus;

    public int GetAttackDamageMalus(StatModifier statModifier) => statModifier.Malus;

    public void RefreshAttackProperties(CreatureInstance newOwner, bool isFromMutation = false)
    {
        owner = newOwner;
        this.isFromMutation = isFromMutation;
        // Binds the effect to this instance and its new owner.
        attackEffect?.Initialize(this);
    }

    public void SetDescriptionVariable(string variableName, string value)
    {
        // Setting an existing name again overwrites its value.
        descriptionVariables[variableName] = value;
    }

    // The description asset is shared by every instance of the move: this instance's values go in before each read
    private LocalizedString Description
    {
        get
        {
            LocalizedString description = attackData.AttackDescription;
            foreach (KeyValuePair<string, string> variable in descriptionVariables)
            {
                EffectsAPI.SetLocalizedStringVariable(description, variable.Key, variable.Value);
            }

            return description;
        }
    }

    public string GetDescription() => Description.GetLocalizedString();

    public string GetEnglishDescription() => EffectsAPI.GetStringInSpecificLanguage(Description, "en");

    public List<KeywordScriptableObject> GetAdditionalKeywords() => attackData.GetAdditionalKeywords();

    public List<KeywordScriptableObject> GetBlacklistKeywords() => attackData.GetBlacklistKeywords();

    public AttackInstance Clone()
    {
        // MemberwiseClone shares every reference, including owner and attack data; the lines below
        // replace the ones each instance must own.
        AttackInstance clone = (AttackInstance)MemberwiseClone();
        clone.uniqueId = Guid.NewGuid().ToString();
        clone.descriptionVariables = new Dictionary<string, string>(descriptionVariables);
        clone.attackEffect = attackEffect?.Clone();
        // Without this the cloned effect would stay bound to the original instance.
        clone.attackEffect?.Initialize(clone);
        return clone;
    }

    PlayerState IEffectSource.GetEffectPlayerState() => owner?.CurrentPlayerState;

    CreatureInstance IEffectSource.TryGetSourceCreature() => owner;

    public class AttackInstanceSnapshot
    {
        private readonly AbstractAttackEffect attackEffect;
        private readonly int currentNumberOfUses;
        private readonly bool isFromMutation;
        private readonly Dictionary<string, string> descriptionVariables;
        private readonly CreatureInstance owner;

        public AttackInstanceSnapshot(AttackInstance attackInstance)
        {
            // Cloned at capture so later changes to the live effect do not alter the snapshot.
            attackEffect = attackInstance.attackEffect?.Clone();
            currentNumberOfUses = attackInstance.currentNumberOfUses;
            isFromMutation = attackInstance.isFromMutation;
            descriptionVariables = new Dictionary<string, string>(attackInstance.descriptionVariables);
            owner = attackInstance.owner;
        }

        public void Restore(AttackInstance attackInstance)
        {
            // uniqueId and attackData are left as they are on the target.
            attackInstance.currentNumberOfUses = currentNumberOfUses;
            attackInstance.descriptionVariables = new Dictionary<string, string>(descriptionVariables);
            // Cloned again on each restore so the same snapshot can be restored more than once.
            attackInstance.attackEffect = attackEffect?.Clone();
            attackInstance.RefreshAttackProperties(owner, isFromMutation);
        }
    }
}
