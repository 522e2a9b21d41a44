/*
 * Per-creature copy of a talent. It pairs the shared TalentScriptableObject with a cloned effect,
 * a unique id, the mutation flag, description variables, a non-serialized owner and a list of
 * blockers. RefreshAndCheckIsTalentEnabled rebuilds the blockers from the modifiers it is given
 * and returns whether the talent can act. CanUseTalent reads the state left by the last refresh.
 * Clone and TalentInstanceSnapshot deep-copy the effect and variables and rebind the effect to the
 * target instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class TalentInstance : IEffectSource, IKeywordable
{
    [SerializeField]
    private TalentScriptableObject talentData;

    [SerializeField]
    private AbstractTalentEffect talentEffect;

    [SerializeField]
    private string uniqueId;

    [SerializeField]
    private bool isFromMutation;

    [SerializeField]
    private Dictionary<string, string> descriptionVariables = new Dictionary<string, string>();

    /// <summary>
    /// Not serialized: null after loading until RefreshTalentProperties sets it.
    /// </summary>
    [NonSerialized]
    private CreatureInstance owner;

    // What keeps this talent from working this frame (sonar, a disabling token...)
    [NonSerialized]
    private List<IEffectSource> talentBlockers = new List<IEffectSource>();

    public TalentInstance(TalentScriptableObject talentData, CreatureInstance owner = null, bool isFromMutation = false)
    {
        this.talentData = talentData;
        uniqueId = Guid.NewGuid().ToString();
        // Cloned so that effect state is kept per talent instead of on the shared asset.
        talentEffect = talentData.talentEffect?.Clone();
        RefreshTalentProperties(owner, isFromMutation);
    }

    public TalentScriptableObject TalentData => talentData;
    public AbstractTalentEffect TalentEffect => talentEffect;
    public CreatureInstance Owner => owner;
    public string UniqueId => uniqueId;
    public bool IsFromMutation => isFromMutation;
    public string TalentName => talentData.TalentName;
    public bool IsCurse => talentData.TalentCategory == TalentScriptableObject.TalentType.Curse;
    public List<IEffectSource> TalentBlockers => talentBlockers;

    /// <summary>
    /// With an effect, CanUseTalent on the effect decides alone; without one, any blocker disables
    /// the talent.
    /// </summary>
    public bool CanUseTalent => talentEffect?.CanUseTalent() ?? talentBlockers.Count == 0;

    // Talents that trigger when their creature is placed: their description carries the "when placed" keyword
    public bool IsAWhenPlacedTalent =>
        KeywordParser.GetKeywordsInDescription(this).Contains(ConstantsManager.BattleConfig.whenPlacedKeyword);

    public bool RefreshAndCheckIsTalentEnabled(List<ITalentBlockerModifier> blockers)
    {
        // A new list rather than a cleared one, so a list handed out earlier through
        // TalentBlockers keeps its old entries.
        talentBlockers = new List<IEffectSource>();
        foreach (ITalentBlockerModifier blocker in blockers)
        {
            blocker.ModifyTalentBlockers(this, talentBlockers);
        }

        // Example: with no effect and one modifier adding a sonar source, Count is 1 and this
        // returns false.
        return CanUseTalent;
    }

    public void RefreshTalentProperties(CreatureInstance newOwner, bool isFromMutation)
    {
        owner = newOwner;
        this.isFromMutation = isFromMutation;
        // Only fills the list when it is null, which covers a non-serialized field left empty; an
        // existing list is kept.
        talentBlockers ??= new List<IEffectSource>();
        // Binds the effect to this instance and its owner.
        talentEffect?.Initialize(this);
    }

    public void SetDescriptionVariable(string variableName, string value)
    {
        // Overwrites a value already set under the same name.
        descriptionVariables[variableName] = value;
    }

    // The description asset is shared by every instance of the talent: this instance's values go in before each read
    private LocalizedString Description
    {
        get
        {
            LocalizedString description = talentData.TalentDescriptionLocalizedString;
            foreach (KeyValuePair<string, string> variable in descriptionVariables)
            {
                EffectsAPI.SetLocalizedStringVariable(description, variable.Key, variable.Value);
            }

            return description;
        }
    }

    public string GetDescription() => Description.GetLocalizedString();

    public string GetEnglishDescription() => EffectsAPI.GetStringInSpecificLanguage(Description, "en");

    public List<KeywordScriptableObject> GetAdditionalKeywords() => talentData.GetAdditionalKeywords();

    public List<KeywordScriptableObject> GetBlacklistKeywords() => talentData.GetBlacklistKeywords();

    public TalentInstance Clone()
    {
        // MemberwiseClone shares every reference; the lines below give the clone its own id,
        // variables, blockers and effect.
        TalentInstance clone = (TalentInstance)MemberwiseClone();
        clone.uniqueId = Guid.NewGuid().ToString();
        clone.descriptionVariables = new Dictionary<string, string>(descriptionVariables);
        // The clone starts unblocked until its own refresh, without sharing the original's list.
        clone.talentBlockers = new List<IEffectSource>();
        clone.talentEffect = talentEffect?.Clone();
        // Without this the cloned effect would stay bound to the original talent.
        clone.talentEffect?.Initialize(clone);
        return clone;
    }

    PlayerState IEffectSource.GetEffectPlayerState() => owner?.CurrentPlayerState;

    CreatureInstance IEffectSource.TryGetSourceCreature() => owner;

    public class TalentInstanceSnapshot
    {
        private readonly AbstractTalentEffect talentEffect;
        private readonly bool isFromMutation;
        private readonly Dictionary<string, string> descriptionVariables;
        private readonly CreatureInstance owner;

        public TalentInstanceSnapshot(TalentInstance talentInstance)
        {
            // Blockers are not captured; they are rebuilt by the next refresh.
            talentEffect = talentInstance.talentEffect?.Clone();
            isFromMutation = talentInstance.isFromMutation;
            descriptionVariables = new Dictionary<string, string>(talentInstance.descriptionVariables);
            owner = talentInstance.owner;
        }

        public void Restore(TalentInstance talentInstance)
        {
            talentInstance.descriptionVariables = new Dictionary<string, string>(descriptionVariables);
            // Cloned again so the same snapshot can be restored more than once.
            talentInstance.talentEffect = talentEffect?.Clone();
            // Rebinds the effect; the current blocker list stays, because it is not null.
            talentInstance.RefreshTalentProperties(owner, isFromMutation);
        }
    }
}
