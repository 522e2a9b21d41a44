/*
 * Publishes the scene's battle config as a static, with shortcuts to its sub-assets, so code
 * anywhere reads settings through it. Awake sets the static, so it has to run before any reader;
 * the shortcuts dereference BattleConfig and throw while it is unset.
 */
using System.Linq;
using UnityEngine;

public class ConstantsManager : MonoBehaviour
{
    [SerializeField] private BattleConfigScriptableObject battleConfig;

    public static BattleConfigScriptableObject BattleConfig { get; private set; }
    public static DemoConfigScriptableObject DemoConfig => BattleConfig.demoConfig;
    public static DifficultyConfig DifficultyConfig => BattleConfig.difficultyConfig;
    public static CreatureIndex CreatureIndex => BattleConfig.creatureIndex;
    public static AttackIndex AttackIndex => BattleConfig.attackIndex;
    public static TalentIndex TalentIndex => BattleConfig.talentIndex;
    public static TokenIndex TokenIndex => BattleConfig.tokenIndex;
    public static ItemIndex ItemIndex => BattleConfig.itemIndex;
    public static VfxIndex VfxIndex => BattleConfig.vfxIndex;
    public static LorePageIndex LorePageIndex => BattleConfig.lorePageIndex;
    public static BossDataIndex BossDataIndex => BattleConfig.bossDataIndex;
    public static GameModeIndex GameModeIndex => BattleConfig.gameModeIndex;
    public static DiaryEventIndex DiaryEventIndex => BattleConfig.diaryEventIndex;

    private void Awake()
    {
        // Without a config an error is logged and the static keeps whatever value it had.
        if (battleConfig == null)
        {
            Debug.LogError("ConstantsManager has no battle config");
            return;
        }
        BattleConfig = battleConfig;
    }

    // A creature that belongs to a boss fight left out of the demo (the boss itself or its own special creatures)
    public static bool IsCreatureBannedInDemo(CreatureScriptableObject creature)
    {
        // A boss's main creature is always banned; another creature of its encounters is banned
        // unless its bestiary category is DangerLevel.
        return DemoConfig.DemoBannedBosses.Any(boss => boss.mainBoss == creature
            || (creature.BestiaryCategory != BestiaryManager.BestiaryCategory.DangerLevel && boss.GetEncounterCreatures().Contains(creature)));
    }
}
