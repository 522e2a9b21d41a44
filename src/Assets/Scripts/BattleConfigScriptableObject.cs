/*
 * Holds battle-wide asset references and tuning values in one ScriptableObject created from the
 * editor's asset menu. Inspector headers group the fields into constants, localized strings, and
 * battle, general and run variables. Most members are serialized fields set on the asset itself.
 * Four read-only properties instead read the current game-mode rules or difficulty each time they
 * are accessed, so their values follow whichever mode or difficulty is active and are never stored
 * in the asset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Adds this type to the editor's Create menu under the given path, with "BattleConfig" as the
/// suggested file name for a new asset.
/// </summary>
[CreateAssetMenu(fileName = "BattleConfig", menuName = "ScriptableObjects/Misc/Battle Config", order = 1)]
public class BattleConfigScriptableObject : ScriptableObject
{
    /// <summary>
    /// Header only affects how the inspector lays out the fields below it; it has no effect at
    /// runtime.
    /// </summary>
    [Header("Constants")]
    public TokenScriptableObject attackToken;
    public TokenScriptableObject sturdyToken;
    public TokenScriptableObject vulnerableToken;
    public TokenScriptableObject speedToken;
    public TokenScriptableObject slowToken;
    public TokenScriptableObject weakToken;
    public TokenScriptableObject tamingAttemptToken;
    public TokenScriptableObject poisonToken;
    public TokenScriptableObject sleepToken;
    public TokenScriptableObject dizzyToken;
    public TokenScriptableObject armorToken;
    public TokenScriptableObject torpidityToken;
    public TokenScriptableObject moveDisablerToken;
    public TokenScriptableObject moveGiverToken;
    public TokenScriptableObject talentDisablerToken;

    public ItemIndex itemIndex;
    public TalentIndex talentIndex;
    public AttackIndex attackIndex;
    public CreatureIndex creatureIndex;
    public TokenIndex tokenIndex;
    public KeywordIndex keywordIndex;
    public VfxIndex vfxIndex;
    public BossDataIndex bossDataIndex;
    public GameModeIndex gameModeIndex;
    public LorePageIndex lorePageIndex;
    public DiaryEventIndex diaryEventIndex;
    public DemoConfigScriptableObject demoConfig;

    public KeywordScriptableObject limitedUseKeyword;
    public KeywordScriptableObject curseKeyword;
    public KeywordScriptableObject limitedTurnsKeyword;
    public Color creatureUnseenSilouhetteColor;
    public Color backgroundUnseenSilouhetteColor;

    public EncountersScriptableObject encounters;

    public ItemScriptableObject talentEssence;
    public ItemScriptableObject attackEssence;

    public int healAfterTame;
    public bool healAfterTameBasedOnFood;

    public DifficultyConfig difficultyConfig;
    public EvolutionDatabaseScriptableObject evolutionDatabase;
    public AccessibilityConfigScriptableObject accessibilityConfig;

    public TalentScriptableObject theWorldTalent;
    public TalentScriptableObject sonarTalent;
    public TalentScriptableObject firstResponderTalent;
    public TalentScriptableObject reverseWorldTalent;

    public KeywordScriptableObject whenPlacedKeyword;

    public DiaryEventScriptableObject ascendEvent;
    public DiaryEventScriptableObject silverBeetleEvent;

    public CreatureScriptableObject ascendedWhale;
    public CreatureScriptableObject babyWhale;
    public CreatureScriptableObject ascendedAbomination;
    public CreatureScriptableObject lanternDog;
    public CreatureScriptableObject amalgamate;
    public CreatureScriptableObject lumi;

    public Sprite battleMapNodeIcon;
    public Sprite eventMapNodeIcon;
    public Sprite restSiteMapIcon;

    public GameObject modalWindowPrefab;
    public GameObject fadePrefab;

    public SoundsHolderScriptableObject soundsHolder;
    public EndlessAbilityBlacklistScriptableObject endlessAbilityBlacklist;

    public GameObject poisonParticlesPrefab;
    public BossDataScriptableObject trueFinalBoss;

    public BiomeEncounterScriptableObject endlessAbominationGenerator;
    public BiomeEncounterScriptableObject endlessRealBattleTerrain;

    [Header("Default Localized Strings")]
    public LocalizedString yesButton;
    public LocalizedString noButton;
    public LocalizedString okButton;

    public LocalizedString warningTitle;
    public LocalizedString informationTitle;
    public LocalizedString tokenCantBeStacked;
    public LocalizedString talentDialogueBoxText;
    public LocalizedString sonarAlertTitle;
    public LocalizedString sonarAlertContent;
    public LocalizedString bestiaryAddedTitle;
    public LocalizedString bestiaryAddedContent;
    public LocalizedString genericWarning;
    public LocalizedString tutorialDontGiveSameItemWarning;
    public LocalizedString cantRetreatMessage;
    public LocalizedString criticalHitMessage;
    public LocalizedString creatureAddedTitle;
    public LocalizedString alwaysHitsFirst;
    public LocalizedString alwaysHitsLast;
    public LocalizedString cantGetMoreMutationsTalentMessage;
    public LocalizedString handFullWarning;
    public LocalizedString noCardsToDrawWarning;
    public LocalizedString cantUseItemOnThisCreatureWarning;

    public LocalizedString optionEnabledString;
    public LocalizedString optionDisabledString;
    public LocalizedString optionManualSkipTurn;
    public LocalizedString optionAutoSkipTurn;
    public LocalizedString optionFastAutoSkipTurn;

    public LocalizedString immuneToTokenMessage;
    public LocalizedString allyImmuneToTokenMessage;

    [Header("Logs Localized Strings")]
    public LocalizedString useMoveLog;
    public LocalizedString takeDamageLog;
    public LocalizedString deathLog;
    public LocalizedString healLog;
    public LocalizedString enterBattleLog;
    public LocalizedString leaveBattleLog;
    public LocalizedString useItemLog;
    public LocalizedString useItemOnCreatureLog;
    public LocalizedString successfulTameLog;
    public LocalizedString failedTameLog;
    public LocalizedString turnsLog;
    public LocalizedString speedLog;

    [Header("Undo Notifications Localized Strings")]
    public LocalizedString undoFailedTameAttemptNotification;
    public LocalizedString undoSuccessfulTameNotification;
    public LocalizedString undoCardPlacementNotification;
    public LocalizedString undoCardRetreatNotification;
    public LocalizedString undoAttackPhaseNotification;
    public LocalizedString undoUsedItemNotification;

    /// <summary>
    /// Nothing is stored for this in the asset. Every read goes to GameModeManager.CurrentRules, so
    /// inspector edits here cannot change it.
    /// </summary>
    public int NumberOfRetreatsPerTurn => GameModeManager.CurrentRules.numberOfRetreatsPerTurn;

    /// <summary>
    /// Read live from the current difficulty, so the undo allowance changes with the selected
    /// difficulty, not with this asset.
    /// </summary>
    public int NumberOfUndosPerBattle => DifficultyConfig.CurrentDifficulty.numberOfUndosPerBattle;

    
    /// <summary>
    /// Despite the lower-case field-style name, this is a computed property backed by the
    /// difficulty's numberOfFoodRewards.
    /// </summary>
    public int numberOfRewards => DifficultyConfig.CurrentDifficulty.numberOfFoodRewards;

    
    /// <summary>
    /// Also a computed property, read from the current difficulty's healAfterBattle each time it is
    /// accessed.
    /// </summary>
    public int healAfterBattle => DifficultyConfig.CurrentDifficulty.healAfterBattle;


    /// <summary>
    /// These initializers are only defaults for a newly created asset; values saved in the asset's
    /// serialized data take their place when it loads.
    /// </summary>
    [Header("Battle Variables")] public int numberOfCardsToDraw = 5;
    public int maxCardsInHand = 5;
    /// <summary>
    /// Its default matches BattleState.NumberOfSlots before that property is set from its
    /// constructor argument.
    /// </summary>
    public int maxNumberOfSlots = 3;

    /// <summary>
    /// Defaults range from 0.15 to 0.85. Unlike the mutation chances below, these have no Range
    /// attribute, so the inspector does not limit them.
    /// </summary>
    public float foodDislikeTamingEffectivenessMultiplicator = 0.5f;
    public float foodNeutralTamingEffectivenessMultiplicator = 0.75f;
    public float mutationTamingEffectivenessMultiplicator = 0.85f;
    public float tamingAttemptEffectivenessMultiplication = 0.15f;

    [Header("General Variables")]
    [Range(0, 1)]
    public float speedMutationChance = 0.1f;
    [Range(0, 1)]
    public float attackMutationChance = 0.1f;
    [Range(0, 1)]
    public float talentMutationChance = 0.1f;
    [Range(0, 1)]
    public float maxHealthMutationChance = 0.1f;

    public int attackMutationDangerLevelDelta = 2;

    /// <summary>
    /// Run-level defaults are plain serialized ints. Unlike the reward and heal counts above, they
    /// do not come from the difficulty.
    /// </summary>
    [Header("Run Variables")]
    public int rewardChoice = 3;
    public int numberOfHerbs = 1;
    public int healAfterRetreat = 1;
    public int numberOfEncounterChoices = 2;
    public int numberOfRats = 4;
    public int legendaryEncounterInterval = 4;

    public Color mutationTextColor = Color.magenta;
    public Color badMutationTextColor = Color.red;
    public Color curseTextColor = Color.red;

    public int maxMutationsForAbilitiesThatGiveMutations = 15;

    /// <summary>
    /// Starts as an empty list so the field is never null on a fresh instance; the asset's saved
    /// entries replace it when it loads.
    /// </summary>
    public List<LocalizedString> dangerLevels = new List<LocalizedString>();
}
