/*
 * Tests the progression around runs: XP and levels, unlocks, bestiary discovery, lore pages, Steam
 * achievements, and what a won battle passes on to the run. MetaTest.Game resets the game mode,
 * rules and difficulty statics. It then builds every ConstantsManager index from one mixed list of
 * assets, switches the demo flag off and spawns a SaveManager. Restart reloads scene 0 and reads
 * the saves back from disk. Achievements spawns the AchievementsManager and resets all Steam
 * stats. Achieved reads an achievement's state from Steam by its enum name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Steamworks;
using TMPro;
using Udar.SceneManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AchievementsManager.Achievement;
using static BestiaryCreatureProfile.DiscoveryStatus;
using Boss = BossSelectionMenu.UnlockableStatus;

// The game's data behind ConstantsManager's indexes (guid = the asset's id) and a SaveManager, as at the title screen
public abstract class MetaTest : GameTest
{
    protected static BattleConfigScriptableObject Game(params ScriptableObject[] assets)
    {
        // Static state is reset before the constants are rebuilt.
        GameModeManager.CurrentGameMode = null;
        GameModeManager.CurrentRules = null;
        DifficultyConfig.currentDifficultyIndex = 0;
        var config = Constants(c =>
        {
            // Each index keeps only the assets of its own type, so one call can pass a mix of
            // types.
            c.creatureIndex = Index<CreatureIndex, CreatureScriptableObject>(assets);
            c.attackIndex = Index<AttackIndex, AttackScriptableObject>(assets);
            c.talentIndex = Index<TalentIndex, TalentScriptableObject>(assets);
            c.tokenIndex = Index<TokenIndex, TokenScriptableObject>(assets);
            c.itemIndex = Index<ItemIndex, ItemScriptableObject>(assets);
            c.bossDataIndex = Index<BossDataIndex, BossDataScriptableObject>(assets);
            c.gameModeIndex = Index<GameModeIndex, GameModeScriptableObject>(assets);
            // The first game mode passed becomes the default. If none is passed, the default is
            // null.
            c.gameModeIndex.defaultGameMode = assets.OfType<GameModeScriptableObject>().FirstOrDefault();
            c.lorePageIndex = Index<LorePageIndex, LorePageScriptableObject>(assets);
            // Lore pages keep the order they were passed in.
            c.lorePageIndex.lorePageOrder = Asset<AllLorePagesScriptableObject>(null, ("allLorePages", assets.OfType<LorePageScriptableObject>().ToList()));
            // Two difficulty levels, 0 and 1, so a test can switch to level 1.
            c.difficultyConfig = new DifficultyConfig { difficultyData = { new(), new() } };
            Set(c.demoConfig, ("isDemoVersion", false)); // the full game: the demo blocks achievements
        });
        Spawn<SaveManager>();
        return config;
    }

    protected static I Index<I, T>(params ScriptableObject[] assets) where I : AbstractIndex<T> where T : ScriptableObject
        => Asset<I>(null, ("entries", assets.OfType<T>().Select(a => new AbstractIndex<T>.IndexEntry { guid = "g" + a.GetHashCode(), asset = a }).ToList()));

    protected static CreatureScriptableObject Creature(string json = "{\"maxHealth\":10}", params (string, object)[] fields)
        => Asset<CreatureScriptableObject>(json, fields);

    // Quits and starts the game again: the scene's objects are gone, the saves are read back from disk
    protected static void Restart(Action beforeLoad = null)
    {
        // A frame passes after the load, so the old objects are gone before a new SaveManager is
        // spawned.
        SceneManager.LoadScene(0);
        RunFrames(1);
        Spawn<SaveManager>();
        // beforeLoad runs between the spawn and the read from disk.
        beforeLoad?.Invoke();
        Run(SaveManager.LoadFromDisk());
    }

    protected static void Achievements()
    {
        Spawn<AchievementsManager>();
        RunFrames(1);
        // With Steam stats reset, Achieved reports only what the current test unlocks.
        SteamUserStats.ResetAll(true);
    }

    protected static bool Achieved(AchievementsManager.Achievement achievement) => new Steamworks.Data.Achievement(achievement.ToString()).State;
}

public class MetaTests : MetaTest
{
    [Fact]
    public void XpFromOneGainCrossesSeveralLevelsAndUnlocksTheirRewards()
    {
        // Three assets carry a level requirement, matching the 3 unlocks left expected at the
        // start.
        var creature = Creature("{\"isUnlockableAfterLevelUp\":true,\"levelToUnlock\":3}");
        var boss = Asset<BossDataScriptableObject>("{\"levelUnlock\":3}");
        Game(creature, boss, Asset<GameModeScriptableObject>(), Asset<GameModeScriptableObject>("{\"levelUnlock\":2}"));
        Assert.Equal(3, XpManager.GetNumberOfUnlocksLeft(XpManager.CurrentLevel));
        Assert.False(creature.IsAllowedToAppear());
        Assert.Equal(Boss.Locked, BossSelectionMenu.GetUnlockableStatus(boss));

        // 250 takes level 1 to 2 and 275 takes level 2 to 3, leaving 40 at level 3.
        Run(XpManager.GainXp(250 + 275 + 40, null));
        Assert.Equal((3, 40), (XpManager.CurrentLevel, XpManager.CurrentExperience));
        Assert.Equal(0, XpManager.GetNumberOfUnlocksLeft(XpManager.CurrentLevel));
        Assert.True(creature.IsAllowedToAppear());
        Assert.Equal(Boss.Unseen, BossSelectionMenu.GetUnlockableStatus(boss));

        // 40 + 260 = 300 fills level 3 exactly, so the result is level 4 with 0 XP.
        Run(XpManager.GainXp(260, null));
        Assert.Equal((4, 0), (XpManager.CurrentLevel, XpManager.CurrentExperience));
    }

    private static ExperiencePanel XpPanel()
    {
        TextMeshProUGUI Text() => new GameObject().AddComponent<TextMeshProUGUI>();
        Image Fill() => new GameObject().AddComponent<Image>();
        var bar = Spawn<XpBar>(("currentLevelText", Text()), ("nextLevelText", Text()), ("numberOfUnlocksLeftText", Text()),
            ("xpGainedText", Text()), ("xpCounterText", Text()), ("xpBarFill", Fill()), ("xpBarPredictedFill", Fill()));
        var panel = Spawn<ExperiencePanel>(("mainPanel", new GameObject().AddComponent<CanvasGroup>().gameObject), ("xpBar", bar));
        RunFrames(1);
        return panel;
    }

    [Fact]
    public void TheExperiencePanelShowsTheXpGainedLevelByLevel()
    {
        Game();
        var panel = XpPanel();
        var bar = panel.XpBar;
        // ShowPanel gets 565 = 250 + 275 + 40 before any gain, and the predicted fill is expected
        // to be full.
        Run(panel.ShowPanel(565));
        Assert.Equal(1f, Get<Image>(bar, "xpBarPredictedFill").fillAmount);

        Run(XpManager.GainXp(565, panel.XpBar));
        Assert.Equal((3, 40), (XpManager.CurrentLevel, XpManager.CurrentExperience));
        Assert.Equal(("3", "40 / 300"), (Get<TextMeshProUGUI>(bar, "currentLevelText").text, Get<TextMeshProUGUI>(bar, "xpCounterText").text));
        // The fill shows 40 of the 300 needed at level 3, checked to three decimals.
        Assert.Equal(40f / 300, Get<Image>(bar, "xpBarFill").fillAmount, 3);
    }

    [Fact]
    public void ALostRunGivesXpInTheFullGameOnly()
    {
        // Game resets the state on each pass. Deleting the global save lets its reappearance mark
        // the end of the defeat's save.
        foreach (bool demo in new[] { true, false })
        {
            Game();
            Set(ConstantsManager.DemoConfig, ("isDemoVersion", demo));
            XpPanel();
            var defeat = Spawn<DefeatPanelDisplay>(("mainPanel", new GameObject()), ("realDeathPanel", new GameObject()),
                ("undoButton", new GameObject("Undo", typeof(RectTransform)).GetComponent<RectTransform>()));
            File.Delete(Path.Combine(DataPath, "global.dat"));

            defeat.AcceptDefeat();
            RunUntil(() => File.Exists(Path.Combine(DataPath, "global.dat")));

            Assert.Equal(demo ? 0 : 188, XpManager.CurrentExperience);
        }
    }

    [Fact]
    public void AfterABattleWonTheSurvivorsAndTheTamedGoOnHealedWithTheItemsLeft()
    {
        // The attack has 2 uses and Fighter empties them, so the asserted 2 shows that uses are
        // refilled after the win.
        var attack = Asset<AttackScriptableObject>("{\"numberOfUses\":2}");
        var creature = Creature("{\"maxHealth\":20,\"numberOfAttacks\":{\"x\":1,\"y\":1}}",
            ("attacks", new List<ItemProbability<AttackScriptableObject>> { new() { item = attack, probability = 1 } }));
        var (item, token) = (Asset<ItemScriptableObject>(), Asset<TokenScriptableObject>());
        var config = Game(creature, attack, item, token);
        // The expected healths of 9, 20 and 9 fit 4 + 5, then 19 + 5 capped at the max of 20, then
        // 1 + 5 + 3 for the tamed creature.
        config.difficultyConfig.difficultyData[0].healAfterBattle = 5;
        config.healAfterTame = 3;
        // The battle scene at build index 1 is loaded additively, and RunManager is pointed at it
        // through a SceneField.
        SceneManager.LoadScene(1, LoadSceneMode.Additive);
        RunFrames(1);
        var run = Spawn<RunManager>(("config", config), ("battleScene", Set(new SceneField(), ("_buildIndex", 1))));
        var diary = Spawn<DiaryProgressionManager>(("diaryEventTable", Asset<DiaryEventTableScriptableObject>()));
        diary.enabled = false;
        RunFrames(1);
        var player = new BattleState(null, 3).Player1State;
        CreatureInstance Fighter(int health)
        {
            var fighter = new CreatureInstance(creature) { CurrentHealth = health };
            fighter.AttackInstances[0].CurrentNumberOfUses = 0;
            return fighter;
        }
        var (onBoard, inHand, dead, tamed, summoned) = (Fighter(4), Fighter(19), Fighter(0), Fighter(1), Fighter(9));
        onBoard.ForceAddTokenInstance(new TokenInstance(token, null));
        // The summoned creature is marked temporary and is expected not to join the run.
        summoned.IsTemporary = true;
        player.BoardCreatures[0] = onBoard;
        player.BoardCreatures[1] = summoned;
        player.Hand.Add(inHand);
        player.Graveyard.Add(dead);
        player.NewlyTamedCreatures.Add(tamed);
        player.SetItems(new() { new ItemInstance(item) });

        run.OnWonBattle(player.BattleState);
        // the diary goes on to the next encounter once the run is saved (and its backup made)
        RunUntil(() => Directory.GetFiles(DataPath, "dive.dat", SearchOption.AllDirectories).Length == 2);
        // One more frame lets the diary advance after the files appear.
        RunFrames(1);
        Assert.Equal(1, diary.currentEncounterIndex);
        // The creatures from the board, the hand and the taming carry on in that order, and the
        // graveyard creature goes to the dead list.
        Assert.Equal(new[] { onBoard, inHand, tamed }, run.PlayerCreatures);
        Assert.Equal(new[] { 9, 20, 9 }, run.PlayerCreatures.Select(c => c.CurrentHealth));
        // The token on the board creature does not carry into the run.
        Assert.Empty(onBoard.TokenInstances);
        Assert.All(run.PlayerCreatures, c => Assert.Equal(2, c.AttackInstances[0].CurrentNumberOfUses));
        Assert.Equal(new[] { dead }, run.PlayerDeadCreatures);
        Assert.Same(item, Assert.Single(run.PlayerItems).ItemData);
    }

    [Fact]
    public void XpEarnedFollowsDifficultyVictoryAndEncountersWon()
    {
        // Difficulty 1 gets an xpMultiplier of 2, and a victory is expected to give 750.
        Game().difficultyConfig.difficultyData[1].xpMultiplier = 2;
        DifficultyConfig.currentDifficultyIndex = 1;
        Assert.Equal(750, XpManager.GetXpToEarn(true));

        ConstantsManager.BattleConfig.encounters = Asset<EncountersScriptableObject>("{\"encounters\":[{},{},{},{}]}");
        Spawn<DiaryProgressionManager>().currentEncounterIndex = 1;
        // With four encounters and the diary at index 1, a defeat is expected to give 94, while a
        // victory stays at 750.
        Assert.Equal(94, XpManager.GetXpToEarn(false));
        Assert.Equal(750, XpManager.GetXpToEarn(true));
    }

    [Fact]
    public void WinningARunUnlocksTheNextBossAndDifficulty()
    {
        var first = Asset<BossDataScriptableObject>();
        var second = Asset<BossDataScriptableObject>("{\"order\":1}");
        var mode = Asset<GameModeScriptableObject>();
        var creature = Creature();
        // The bosses are passed out of order. The expected statuses follow the order field, where
        // second has 1, not their place in the list.
        Game(mode, second, first, creature);
        Achievements();
        Assert.Equal((Boss.Unseen, Boss.Locked), (BossSelectionMenu.GetUnlockableStatus(first), BossSelectionMenu.GetUnlockableStatus(second)));
        Assert.False(UnlockablesManager.IsDifficultyLevelUnlocked(1));

        UnlockablesManager.AddVictoriousCreature(creature);
        // Beating the first boss at difficulty 0 marks it seen, makes the second boss available
        // and unlocks difficulty 1 but not 2. It also grants only BeatBoss1.
        UnlockablesManager.AddBeatenBoss(first, mode, 0);
        Assert.Equal((Boss.Seen, Boss.Unseen), (BossSelectionMenu.GetUnlockableStatus(first), BossSelectionMenu.GetUnlockableStatus(second)));
        Assert.True(UnlockablesManager.IsDifficultyLevelUnlocked(1));
        Assert.False(UnlockablesManager.IsDifficultyLevelUnlocked(2));
        Assert.True(Achieved(BeatBoss1));
        Assert.False(Achieved(BeatBoss2));

        // A win at difficulty 1 raises the record for this boss and mode to 1. A boss never beaten
        // reports -1.
        UnlockablesManager.AddBeatenBoss(first, mode, 1);
        Assert.Equal(1, UnlockablesManager.GetBossVictoryHighestDifficultyLevel(first, mode));
        Assert.Equal(-1, UnlockablesManager.GetBossVictoryHighestDifficultyLevel(second, mode));
    }

    [Fact]
    public void ACreatureInTheDeckIsDiscovered()
    {
        var pet = Creature();
        var wild = Creature();
        Game(pet, wild);
        // With the tutorial done, a creature in the run's deck reads as discovered, and one never
        // met stays undiscovered.
        SaveManager.SetGlobalValue("TutorialCompleted", true);
        Spawn<RunManager>().PlayerCreatures = new() { new CreatureInstance(pet) };
        Assert.Equal((Discovered, Undiscovered), (pet.DiscoveryStatus, wild.DiscoveryStatus));
    }

    [Fact]
    public void DiscoveryGoesFromSeenToTamedOnceTheTutorialIsDone()
    {
        var creature = Creature();
        var banned = Creature("{\"isBanned\":true}");
        Game(creature, banned);
        Achievements();
        // Before the tutorial flag is set, seeing and discovering leave the creature undiscovered.
        UnlockablesManager.SeeCreature(creature);
        UnlockablesManager.DiscoverCreature(creature);
        Assert.Equal(Undiscovered, creature.DiscoveryStatus);

        SaveManager.SetGlobalValue("TutorialCompleted", true);
        UnlockablesManager.SeeCreature(creature);
        Assert.Equal(Seen, creature.DiscoveryStatus);
        // The banned creature is never seen, yet the all-encountered achievement is granted, so
        // banned creatures do not count toward it.
        Assert.True(Achieved(BestiaryEncounterAll));
        Assert.False(Achieved(BestiaryTameAll));

        UnlockablesManager.DiscoverCreature(creature);
        // Seeing the creature again after discovery does not move it back from Discovered.
        UnlockablesManager.SeeCreature(creature);
        UnlockablesManager.DiscoverCreature(banned);
        Assert.Equal((Discovered, Undiscovered), (creature.DiscoveryStatus, banned.DiscoveryStatus));
        Assert.Equal(1, UnlockablesManager.GetTotalNumberOfDiscoveredCreatures());
        Assert.True(Achieved(BestiaryTameAll));
        Assert.False(Achieved(BestiaryBronzeAll));

        // A victory with the creature grants the bronze bestiary achievement but not the silver
        // one.
        UnlockablesManager.AddVictoriousCreature(creature);
        Assert.True(Achieved(BestiaryBronzeAll));
        Assert.False(Achieved(BestiarySilverAll));
    }

    [Fact]
    public void LorePagesUnlockInTheirOrder()
    {
        // Page 1 has pageType 1. The counts asserted later make it the one Report page and the
        // other three Story pages.
        var pages = Enumerable.Range(0, 4).Select(i => Asset<LorePageScriptableObject>(i == 1 ? "{\"pageType\":1}" : null)).ToArray();
        Game(pages);
        Achievements();
        for (int i = 0; i < 2; i++)
        {
            // what the end of a run unlocks
            var next = ConstantsManager.LorePageIndex.GetLorePageInOrderAtIndex(UnlockablesManager.GetLatestUnlockedLorePageIndex() + 1);
            UnlockablesManager.UnlockLorePage(next);
        }
        Assert.Equal(new[] { true, true, false, false }, pages.Select(UnlockablesManager.IsLorePageUnlocked));

        // Unlocking page 3 is expected to show page 2 as unlocked too. Yet CollectAllStoryPages
        // stays off until page 2 is unlocked itself.
        UnlockablesManager.UnlockLorePage(pages[3]);
        Assert.True(UnlockablesManager.IsLorePageUnlocked(pages[2]));
        Assert.Equal(3, UnlockablesManager.GetNumberOfUnlockedLorePagesByType(LorePageScriptableObject.PageType.Story));
        Assert.Equal(1, UnlockablesManager.GetNumberOfUnlockedLorePagesByType(LorePageScriptableObject.PageType.Report));
        Assert.False(Achieved(CollectAllStoryPages));

        UnlockablesManager.UnlockLorePage(pages[2]);
        Assert.True(Achieved(CollectAllStoryPages));
    }

    [Fact]
    public void ReachingLevelFiveUnlocksItsSteamAchievement()
    {
        Game();
        Achievements();
        // 250 + 275 + 300 + 325 reaches level 5 exactly.
        Run(XpManager.GainXp(250 + 275 + 300 + 325, null));
        Assert.Equal(5, XpManager.CurrentLevel);
        Assert.True(Achieved(Level5));
        Assert.False(Achieved(Level10));
    }

    [Fact]
    public void AchievementsAreBlockedInTheDemoAndAfterUnlockAll()
    {
        var config = Game();
        Achievements();
        // At level 10, with HasUsedUnlockAll set and the demo flag on, no achievement is granted
        // even after the unlock-all backup is deleted.
        SaveManager.SetGlobalValue("HasUsedUnlockAll", true);
        XpManager.ForceSetLevel(10);
        Set(config.demoConfig, ("isDemoVersion", true));
        SaveManager.DeleteUnlockAllBackupGlobalSave();
        XpManager.HandleAchievements();
        Assert.False(Achieved(Level5));

        Set(config.demoConfig, ("isDemoVersion", false));
        // With the demo flag off and the same save, HandleAchievements is expected to grant
        // Level10.
        XpManager.HandleAchievements();
        Assert.True(Achieved(Level10));
    }
}
