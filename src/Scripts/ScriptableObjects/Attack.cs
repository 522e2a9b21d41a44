/*
 * An attack as editor data: damage, priority, limited uses, AI selection weight and ban, visual
 * effects, extra and blacklisted keywords, and a polymorphic effect. Fields are serialized
 * privately and read through properties. AttackName resolves its localized text on each read,
 * while AttackDescription hands back the LocalizedString itself.
 */
using UnityEngine;
using UnityEngine.Localization;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Attack", menuName = "ScriptableObjects/Attack", order = 1)]

public class AttackScriptableObject : ScriptableObject
{
    [SerializeField] private LocalizedString attackName;
    [SerializeField] private LocalizedString attackDescription;
    public int dangerLevel;
    public string AttackName => attackName.GetLocalizedString();
    public LocalizedString AttackDescription => attackDescription;
    public int AttackDamage => attackDamage;
    public int AttackPriority => attackPriority;
    public AttackType MoveType => moveType;
    public bool IsLimitedUse => isLimitedUse;
    public int NumberOfUses => numberOfUses;
    public bool BannedFromAISelection => bannedFromAISelection;
    public VfxDataScriptableObject TargetVfx => targetVfx;
    public VfxDataScriptableObject StatusVfx => statusVfx;

    [SerializeField] AttackType moveType;
    [SerializeField] bool bannedFromAISelection;
    [SerializeField] int attackDamage;
    [SerializeField] int attackPriority;
    /// <summary>
    /// Min(0) keeps the inspector value from going below zero.
    /// </summary>
    [Min(0)] public float randomnessWeight = 1f;
    [SerializeField] bool isLimitedUse;
    /// <summary>
    /// Min(1) keeps the inspector value at one or more.
    /// </summary>
    [SerializeField][Min(1)] int numberOfUses = 1;

    /// <summary>
    /// FormerlySerializedAs lets assets saved with the field named attackVfx load that value into
    /// targetVfx.
    /// </summary>
    [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("attackVfx")] VfxDataScriptableObject targetVfx;
    [SerializeField] VfxDataScriptableObject statusVfx;

    /// <summary>
    /// SerializeReference lets the asset store any AbstractAttackEffect subclass by reference; new
    /// assets start with a StandardAttackEffect.
    /// </summary>
    [SerializeReference] public AbstractAttackEffect attackEffect = new StandardAttackEffect();

    [SerializeField] List<KeywordScriptableObject> additionalKeywords = new List<KeywordScriptableObject>();
    [SerializeField] List<KeywordScriptableObject> blacklistKeywords = new List<KeywordScriptableObject>();

    /// <summary>
    /// Both getters return the asset's own lists, so a caller that changes a returned list changes
    /// the asset's list.
    /// </summary>
    public List<KeywordScriptableObject> GetAdditionalKeywords() => additionalKeywords;
    public List<KeywordScriptableObject> GetBlacklistKeywords() => blacklistKeywords;

    private bool IsStatusMove() => moveType == AttackType.Status;

    /// <summary>
    /// Standard, Normal and Attack are the same value, so only Status differs.
    /// </summary>
    public enum AttackType
    {
        Standard,
        Normal = Standard,
        Attack = Standard,
        Status
    }
}
