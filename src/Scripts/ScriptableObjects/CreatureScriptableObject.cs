/*
 * A creature's authored data: localized texts, bestiary and card visuals, battle stats, food
 * preferences, weighted talent and attack pools with attack counts, the AI controller and voice
 * clips. Most members are read-only getters over serialized fields. The members with logic are
 * DiscoveryStatus, which asks UnlockablesManager on each read; IsAllowedToAppear, which gates the
 * creature by ban, demo and player level; and GetExcludedAttacksBasedOnSelectedItems, which merges
 * the exclusions of every mutually exclusive group.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Creature", menuName = "ScriptableObjects/Creature", order = 1)]
public class CreatureScriptableObject : ScriptableObject
{
    // Set by the trypophobia setting
    public static bool IsTrypophobiaCensored { get; set; }

    [SerializeField] private LocalizedString creatureName;
    [SerializeField] private LocalizedString description;
    [SerializeField] private LocalizedString habitat;
    [SerializeField] private LocalizedString funFact;
    [SerializeField] private CreatureCardType cardType;
    [SerializeField] private BestiaryManager.BestiaryCategory bestiaryCategory;
    [SerializeField] private Color cardColor = Color.white;
    [SerializeField] private OffsetedIllustration creatureIllustration;
    [SerializeField] private OffsetedIllustration backgroundIllustration;
    [SerializeField] private Sprite fullScreenIllustrationOverride;
    [SerializeField] private ImageOffset fullScreenIllustrationOffset;
    [SerializeField] private Sprite sketch;
    [SerializeField] private BestiaryCreaturePage.TextPosition textPosition;
    [SerializeField] private Vector2Int depthRange;
    [SerializeField] private bool useCustomDepthRange;
    [SerializeField] private LocalizedString customDepthRange;

    [SerializeField] private int dangerLevel;
    [SerializeField] private int maxHealth;
    [SerializeField] private int speed;
    [SerializeField] private float tamingFactor = 1;
    [SerializeField] private float mutationChanceMultiplier = 1;
    [SerializeField] private Alimentation.Type likedFood;
    [SerializeField] private Alimentation.Type neutralFood;
    /// <summary>
    /// [Min(0)] only stops the inspector from accepting a negative weight; code can still assign
    /// one.
    /// </summary>
    [Min(0)] public float randomnessWeight = 1;
    /// <summary>
    /// Public, and checked first in IsAllowedToAppear, so a banned creature is refused at any
    /// player level.
    /// </summary>
    public bool isBanned;
    [SerializeField] private bool isUnlockableAfterLevelUp;
    /// <summary>
    /// The level required when isUnlockableAfterLevelUp is set; IsAllowedToAppear never reads it
    /// otherwise.
    /// </summary>
    [SerializeField] private int levelToUnlock;

    /// <summary>
    /// Each entry pairs an asset with a weight; these lists are the type that
    /// GetRandomElementByProbability extends.
    /// </summary>
    [SerializeField] private List<ItemProbability<TalentScriptableObject>> talents = new List<ItemProbability<TalentScriptableObject>>();
    [SerializeField] private List<ItemProbability<AttackScriptableObject>> attacks = new List<ItemProbability<AttackScriptableObject>>();
    [SerializeField] private Vector2Int numberOfAttacks;
    [SerializeField] private bool hasDifferentNumberOfAttacksWhenHasTalent;
    [SerializeField] private Vector2Int numberOfAttacksWhenHasTalent;
    /// <summary>
    /// Each group yields attacks to exclude given the selected talents and attacks; they are merged
    /// in GetExcludedAttacksBasedOnSelectedItems.
    /// </summary>
    [SerializeField] private List<MutuallyExclusiveItems> mutuallyExclusiveItems = new List<MutuallyExclusiveItems>();

    /// <summary>
    /// [SerializeReference] lets any AbstractAIController subclass be stored here; a new asset
    /// starts with a StandardAIController.
    /// </summary>
    [SerializeReference] public AbstractAIController aiController = new StandardAIController();

    [SerializeField] private VoiceAudioClip placedSound;
    [SerializeField] private VoiceAudioClip deathSound;
    [SerializeField] private VoiceAudioClip attackFullscreenSound;
    [SerializeField] private VoiceAudioClip attackStartSound;

    /// <summary>
    /// Name and fun fact are resolved through localization on each read; Description and Habitat
    /// return the LocalizedString for the caller to resolve.
    /// </summary>
    public string CreatureName => creatureName.GetLocalizedString();
    public LocalizedString Description => description;
    public LocalizedString Habitat => habitat;
    public string FunFact => funFact.GetLocalizedString();
    public CreatureCardType CardType => cardType;
    public BestiaryManager.BestiaryCategory BestiaryCategory => bestiaryCategory;
    public Color CardColor => cardColor;
    public OffsetedIllustration CreatureIllustration => creatureIllustration;
    public OffsetedIllustration BackgroundIllustration => backgroundIllustration;
    public Sprite FullScreenIllustrationOverride => fullScreenIllustrationOverride;
    public ImageOffset FullScreenIllustrationOffset => fullScreenIllustrationOffset;
    public Sprite Sketch => sketch;
    public BestiaryCreaturePage.TextPosition TextPosition => textPosition;
    public Vector2Int DepthRange => depthRange;
    public bool UseCustomDepthRange => useCustomDepthRange;
    public LocalizedString CustomDepthRange => customDepthRange;
    /// <summary>
    /// Not cached: each read asks UnlockablesManager, so it reflects the latest unlocks.
    /// </summary>
    public BestiaryCreatureProfile.DiscoveryStatus DiscoveryStatus => UnlockablesManager.GetCreatureDiscoveryStatus(this);

    public int DangerLevel => dangerLevel;
    public int MaxHealth => maxHealth;
    public int Speed => speed;
    public float TamingFactor => tamingFactor;
    public float MutationChanceMultiplier => mutationChanceMultiplier;
    public Alimentation.Type LikedFood => likedFood;
    public Alimentation.Type NeutralFood => neutralFood;
    public bool IsUnlockableAfterLevelUp => isUnlockableAfterLevelUp;
    public int LevelToUnlock => levelToUnlock;

    public List<ItemProbability<TalentScriptableObject>> Talents => talents;
    public List<ItemProbability<AttackScriptableObject>> Attacks => attacks;
    public Vector2Int NumberOfAttacks => numberOfAttacks;
    public bool HasDifferentNumberOfAttacksWhenHasTalent => hasDifferentNumberOfAttacksWhenHasTalent;
    public Vector2Int NumberOfAttacksWhenHasTalent => numberOfAttacksWhenHasTalent;

    public VoiceAudioClip PlacedSound => placedSound;
    public VoiceAudioClip DeathSound => deathSound;
    public VoiceAudioClip AttackFullscreenSound => attackFullscreenSound;
    public VoiceAudioClip AttackStartSound => attackStartSound;

    // Not banned, not left out of the demo, and unlocked by the player's level when it has to be
    public bool IsAllowedToAppear()
    {
        if (isBanned)
        {
            return false;
        }
        // The demo exclusion applies only in a demo build; otherwise IsCreatureBannedInDemo is not
        // called.
        if (ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.IsCreatureBannedInDemo(this))
        {
            return false;
        }
        // Example: with isUnlockableAfterLevelUp true and levelToUnlock 5, this is false at level
        // 4 and true at level 5. With the flag false, the level is never read.
        return !isUnlockableAfterLevelUp || XpManager.CurrentLevel >= levelToUnlock;
    }

    public IEnumerable<AttackScriptableObject> GetExcludedAttacksBasedOnSelectedItems(
        IEnumerable<TalentScriptableObject> selectedTalents, IEnumerable<AttackScriptableObject> selectedAttacks)
    {
        // SelectMany is deferred, so the query reruns on each enumeration; duplicates across
        // groups are kept.
        return mutuallyExclusiveItems.SelectMany(items => items.GetExcludedAttacks(selectedTalents, selectedAttacks));
    }

    /// <summary>
    /// Normal or Fullscreen card layout, chosen per asset through cardType.
    /// </summary>
    public enum CreatureCardType
    {
        Normal,
        Fullscreen
    }
}
