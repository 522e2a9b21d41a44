/*
 * Tracks the player's progress in the global save: creatures discovered and seen, creature
 * victories per difficulty, bosses beaten per game mode, and unlocked lore pages. Each private
 * property calls SaveManager.GetGlobalValue again on every access and drops null entries, and also
 * banned creatures for the creature lists, so every read sees the current stored data. Writes
 * either append through AddValueToGlobalList or store a rebuilt collection with SetGlobalValue.
 * The record methods look for a matching entry before writing and then re-check the related
 * achievements. The query methods return -1 when nothing has been won.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayScripts;
using Sirenix.Serialization;
using UnityEngine;

/// <summary>
/// Holds no fields; all state lives under the save keys named in the property getters and setters
/// below.
/// </summary>
public static class UnlockablesManager {
    private static List<CreatureScriptableObject> DiscoveredCreatures {
        get {
            var discoveredCreatures = SaveManager.GetGlobalValue(
                key: "DiscoveredCreatures",
                defaultValue: new List<CreatureScriptableObject>()
            );
            // Because banned creatures are removed here, every caller that uses this list treats
            // them as undiscovered.
            discoveredCreatures.RemoveAll(creature => creature == null || creature.isBanned);
            return discoveredCreatures;
        }
    }

    private static List<CreatureScriptableObject> SeenCreatures {
        get {
            var seenCreatures = SaveManager.GetGlobalValue(
                key: "SeenCreatures",
                defaultValue: new List<CreatureScriptableObject>()
            );
            seenCreatures.RemoveAll(creature => creature == null || creature.isBanned);
            return seenCreatures;
        }
    }

    private static List<VictoriousCreature> VictoriousCreatures {
        get {
            var victoriousCreatures = SaveManager.GetGlobalValue(
                key: "VictoriousCreatures",
                defaultValue: new List<VictoriousCreature>()
            );
            // Only null records are removed; records whose creature is banned or null stay and
            // still count in the victory queries.
            victoriousCreatures.RemoveAll(creature => creature == null);
            return victoriousCreatures;
        }
    }

    private static Dictionary<GameModeScriptableObject, List<BeatenBoss>> BossesPerGameMode {
        get {
            var bossesPerGameMode = SaveManager.GetGlobalValue(
                key: "BossesPerGameMode",
                defaultValue: new Dictionary<GameModeScriptableObject, List<BeatenBoss>>()
            );

            // Remove null BeatenBoss entries
            foreach ((var gameMode, var beatenBosses) in bossesPerGameMode.ToList()) {
                // A game mode whose list is null keeps its null value; AddBeatenBoss replaces it
                // with an empty list before adding to it.
                if (beatenBosses == null) continue;

                beatenBosses.RemoveAll(boss => boss == null);
            }

            return bossesPerGameMode;
        }
    }

    private static List<LorePageScriptableObject> UnlockedLorePages {
        get {
            var unlockedLorePages = SaveManager.GetGlobalValue(
                key: "UnlockedLorePages",
                defaultValue: new List<LorePageScriptableObject>()
            );
            unlockedLorePages.RemoveAll(lorePage => lorePage == null);
            return unlockedLorePages;
        }
    }


    /// <summary>
    /// Discovered is checked first, so a creature in both lists reports Discovered rather than
    /// Seen.
    /// </summary>
    public static BestiaryCreatureProfile.DiscoveryStatus GetCreatureDiscoveryStatus(CreatureScriptableObject creature) {
        if (DiscoveredCreatures.Contains(creature))
            return BestiaryCreatureProfile.DiscoveryStatus.Discovered;

        if (SeenCreatures.Contains(creature))
            return BestiaryCreatureProfile.DiscoveryStatus.Seen;

        return BestiaryCreatureProfile.DiscoveryStatus.Undiscovered;
    }

    public static void DiscoverCreature(CreatureScriptableObject creature) {
        // Nothing is recorded until the tutorial is finished, and then achievements are not
        // re-checked either.
        if (!SaveManager.IsTutorialCompleted) return;

        if (!DiscoveredCreatures.Contains(creature)) {
            AddValueToGlobalList("DiscoveredCreatures", creature);

            // The creature is stored even when no notification can be shown; only the popup
            // depends on a live NotificationsManager.
            if (NotificationsManager.Instance != null && !creature.isBanned) {
                EffectsAPI.SetLocalizedStringVariable(ConstantsManager.BattleConfig.bestiaryAddedContent, "creature_name",
                    creature.CreatureName);
                NotificationsManager.Instance.DisplayNotification(
                    ConstantsManager.BattleConfig.bestiaryAddedTitle.GetLocalizedString(),
                    ConstantsManager.BattleConfig.bestiaryAddedContent.GetLocalizedString()
                );
            }
        }

        HandleBestiaryAchievements();

        // Discovering also marks the creature as seen, which re-runs the achievement checks a
        // second time.
        SeeCreature(creature);
    }

    private static void HandleBestiaryAchievements() {
        // The target for every bestiary achievement is the count of non-banned creatures in the
        // index, so each check compares counts for equality with this number.
        var totalNumberOfCreatures = ConstantsManager.CreatureIndex.objectList.Values
            .Count(creature => !creature.isBanned);

        // Unlock bestiary achievements
        if (SeenCreatures.Count(x => !x.isBanned) == totalNumberOfCreatures) {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.BestiaryEncounterAll);
        }

        // A creature counts for a tier when its best victory is at that difficulty or higher; for
        // example, a best victory of 2 counts toward tiers 0, 1 and 2, while -1 (no victory)
        // counts toward none.
        bool HasWonWithAllCreaturesInDifficulty(int difficultyLevel) {
            return DiscoveredCreatures.Count(x => GetCreatureVictoryHighestDifficultyLevel(x) >= difficultyLevel) ==
                   totalNumberOfCreatures;
        }

        if (GetTotalNumberOfDiscoveredCreatures() == totalNumberOfCreatures) {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.BestiaryTameAll);
        }

        // Indexes 0 to 3 map to the bronze to diamond achievements; any higher index yields null
        // and unlocks nothing.
        for (int i = 0; i <= DifficultyConfig.HighestDifficultyIndex; i++) {
            if (!HasWonWithAllCreaturesInDifficulty(i)) continue;

            var achievement = i switch {
                0 => AchievementsManager.Achievement.BestiaryBronzeAll,
                1 => AchievementsManager.Achievement.BestiarySilverAll,
                2 => AchievementsManager.Achievement.BestiaryGoldAll,
                3 => AchievementsManager.Achievement.BestiaryDiamondAll,
                _ => (AchievementsManager.Achievement?)null
            };

            if (achievement != null) {
                AchievementsManager.UnlockAchievement((AchievementsManager.Achievement)achievement);
            }
        }
    }

    /// <summary>
    /// Copies the stored list, appends and saves the whole list back; it does not look for
    /// duplicates, so callers check Contains or Any first.
    /// </summary>
    private static void AddValueToGlobalList<T>(string key, T value) {
        var currentList = new List<T>(SaveManager.GetGlobalValue(
            key: key,
            defaultValue: new List<T>()
        ));

        // Add the new value to the list
        currentList.Add(value);

        // Save the updated list back to global save data
        SaveManager.SetGlobalValue(
            key: key,
            value: currentList
        );
    }

    /// <summary>
    /// Shares the tutorial gate with DiscoverCreature and re-checks the bestiary achievements even
    /// when the creature was already seen.
    /// </summary>
    public static void SeeCreature(CreatureScriptableObject creature) {
        if (!SaveManager.IsTutorialCompleted) return;

        if (!SeenCreatures.Contains(creature)) {
            AddValueToGlobalList("SeenCreatures", creature);
        }

        HandleBestiaryAchievements();
    }

    // Debug methods
    public static void UnlockAllCreatures() {
        // Gathers danger levels 1 to 4 plus the Boss and Special categories; a creature found in
        // more than one query is kept once by Distinct below.
        var allCreatures = new List<CreatureScriptableObject>()
            .Concat(ConstantsManager.CreatureIndex.GetCreaturesByDangerLevel(1))
            .Concat(ConstantsManager.CreatureIndex.GetCreaturesByDangerLevel(2))
            .Concat(ConstantsManager.CreatureIndex.GetCreaturesByDangerLevel(3))
            .Concat(ConstantsManager.CreatureIndex.GetCreaturesByDangerLevel(4))
            .Concat(ConstantsManager.CreatureIndex
                .GetCreaturesByBestiaryCategory(BestiaryManager.BestiaryCategory.Boss))
            .Concat(ConstantsManager.CreatureIndex
                .GetCreaturesByBestiaryCategory(BestiaryManager.BestiaryCategory.Special))
            .ToList();

        // Creatures that IsAllowedToAppear rejects are excluded before both lists are overwritten.
        allCreatures.RemoveAll(creature => !creature.IsAllowedToAppear());
        var allDistinctCreatures = allCreatures.Distinct().ToList();

        SaveManager.SetGlobalValue(
            key: "DiscoveredCreatures",
            value: allDistinctCreatures
        );

        SaveManager.SetGlobalValue(
            key: "SeenCreatures",
            value: allDistinctCreatures
        );

        var allVictoriousCreatures = new List<VictoriousCreature>();

        // Every creature gets a difficulty 1 victory dated now; the code then writes index 0, so
        // it relies on at least one creature being left after filtering.
        foreach (var creature in allDistinctCreatures) {
            var victoriousCreature = new VictoriousCreature {
                creature = creature,
                difficultyLevel = 1,
                victoryDate = DateTime.Now
            };

            allVictoriousCreatures.Add(victoriousCreature);
        }

        // Set first creature to difficulty level 2
        allVictoriousCreatures[0].difficultyLevel = 2;


        // Add current save info to ensure completing the challenge is still possible
        allVictoriousCreatures.AddRange(VictoriousCreatures);

        SaveManager.SetGlobalValue(
            key: "VictoriousCreatures",
            value: allVictoriousCreatures
        );
    }

    /// <summary>
    /// Only creatures in the DangerLevel category count, so a Boss or Special creature with a
    /// matching danger level is left out.
    /// </summary>
    public static int GetNumberOfDiscoveredCreaturesByDangerLevel(int dangerLevel) {
        return DiscoveredCreatures.Count(creature =>
            creature.DangerLevel == dangerLevel &&
            creature.BestiaryCategory == BestiaryManager.BestiaryCategory.DangerLevel
        );
    }

    public static int GetNumberOfDiscoveredCreaturesByCategory(BestiaryManager.BestiaryCategory category) {
        return DiscoveredCreatures.Count(creature =>
            creature.BestiaryCategory == category &&
            !creature.isBanned
        );
    }

    public static int GetTotalNumberOfDiscoveredCreatures() {
        return DiscoveredCreatures.Count(creature =>
            !creature.isBanned
        );
    }

    /// <summary>
    /// The victory is stored at the current difficulty index; a second win at the same difficulty
    /// is ignored, but a win at a new difficulty adds another record.
    /// </summary>
    public static void AddVictoriousCreature(CreatureScriptableObject creature) {
        var victoriousCreature = new VictoriousCreature {
            creature = creature,
            difficultyLevel = DifficultyConfig.currentDifficultyIndex,
            victoryDate = DateTime.Now
        };

        if (VictoriousCreatures.Any(x =>
                x.creature == victoriousCreature.creature && x.difficultyLevel == victoriousCreature.difficultyLevel)) {
            return;
        }

        AddValueToGlobalList("VictoriousCreatures", victoriousCreature);
        // Runs only when a new record was saved, because a duplicate returns earlier.
        HandleBestiaryAchievements();
    }

    /// <summary>
    /// Scans every record for this creature and returns the largest difficulty, or -1 when there
    /// are none.
    /// </summary>
    public static int GetCreatureVictoryHighestDifficultyLevel(CreatureScriptableObject creature) {
        var victories = VictoriousCreatures.Where(vc => vc.creature == creature);

        if (victories.Any()) {
            return victories.Max(vc => vc.difficultyLevel);
        }

        return -1; // No victories found
    }

    public static void AddBeatenBoss(
        BossDataScriptableObject bossData,
        GameModeScriptableObject gameMode,
        int difficultyLevel
    ) {
        // The dictionary is copied, but its lists are the same instances that BossesPerGameMode
        // returned, so the Add below acts on those lists.
        var allBeatenBossesPerGameMode = new Dictionary<GameModeScriptableObject, List<BeatenBoss>>(BossesPerGameMode);

        var beatenBoss = new BeatenBoss {
            bossData = bossData,
            difficultyLevel = difficultyLevel
        };

        if (!allBeatenBossesPerGameMode.ContainsKey(gameMode)) {
            allBeatenBossesPerGameMode.Add(gameMode, new List<BeatenBoss>());
        }

        if (allBeatenBossesPerGameMode[gameMode] == null) {
            allBeatenBossesPerGameMode[gameMode] = new List<BeatenBoss>();
        }

        // Achievements are handled before the duplicate check, so beating an already recorded boss
        // still unlocks its achievement; a null boss only logs a warning here and is still
        // recorded.
        HandleBossAchievements(
            bossData: bossData,
            gameMode: gameMode
        );

        // A boss counts as a duplicate only when both the boss and the difficulty match; the save
        // is written only for new entries.
        if (allBeatenBossesPerGameMode[gameMode].Any(x =>
                x.bossData == beatenBoss.bossData && x.difficultyLevel == beatenBoss.difficultyLevel)) {
            return;
        }

        allBeatenBossesPerGameMode[gameMode].Add(beatenBoss);

        SaveManager.SetGlobalValue(
            key: "BossesPerGameMode",
            value: allBeatenBossesPerGameMode
        );
    }

    private static void HandleBossAchievements(BossDataScriptableObject bossData, GameModeScriptableObject gameMode) {
        if (bossData == null) {
            Debug.LogWarning("Boss data is null. Cannot handle achievements.");
            return;
        }

        // The boss order picks the achievement: order 0 maps to BeatBoss1 through order 4 to
        // BeatBoss5, and any other order unlocks nothing.
        var achievement = bossData.order switch {
            0 => AchievementsManager.Achievement.BeatBoss1,
            1 => AchievementsManager.Achievement.BeatBoss2,
            2 => AchievementsManager.Achievement.BeatBoss3,
            3 => AchievementsManager.Achievement.BeatBoss4,
            4 => AchievementsManager.Achievement.BeatBoss5,
            _ => (AchievementsManager.Achievement?)null
        };

        if (achievement != null) {
            AchievementsManager.UnlockAchievement((AchievementsManager.Achievement)achievement);
        }
    }

    /// <summary>
    /// Returns the highest difficulty at which this boss was beaten in this game mode, or -1 when
    /// the mode has no entry or no match.
    /// </summary>
    public static int GetBossVictoryHighestDifficultyLevel(BossDataScriptableObject bossData,
        GameModeScriptableObject gameMode) {
        if (BossesPerGameMode.ContainsKey(gameMode)) {
            var victories = BossesPerGameMode[gameMode].Where(boss => boss.bossData == bossData);

            if (victories.Any()) {
                return victories.Max(boss => boss.difficultyLevel);
            }
        }

        return -1; // No victories found
    }

    /// <summary>
    /// Takes the maximum over every boss beaten in the mode, so one boss beaten at difficulty 2
    /// makes the result 2.
    /// </summary>
    public static int GetGameModeVictoryHighestDifficultyLevel(GameModeScriptableObject gameMode) {
        if (BossesPerGameMode.ContainsKey(gameMode)) {
            var victories = BossesPerGameMode[gameMode];

            if (victories.Any()) {
                return victories.Max(boss => boss.difficultyLevel);
            }
        }

        return -1; // No victories found
    }

    // Set up a save in which all bosses have been beaten
    public static void BeatAllBosses() {
        // First every gamemode and every boss
        var gameModes = ConstantsManager.GameModeIndex.objectList.Values;
        var bosses = ConstantsManager.BossDataIndex.objectList.Values;

        // Add them via the AddBeatenBoss method
        foreach (var gameMode in gameModes) {
            // Each boss in each game mode goes through AddBeatenBoss at difficulty 2, so boss
            // achievements fire and existing records are skipped; in the demo, bosses on the demo
            // ban list are skipped.
            foreach (var boss in bosses) {
                // Skip banned bosses in demo version
                if (ConstantsManager.DemoConfig.IsDemoVersion &&
                    ConstantsManager.DemoConfig.DemoBannedBosses.Contains(boss))
                    continue;

                AddBeatenBoss(
                    bossData: boss,
                    gameMode: gameMode,
                    difficultyLevel: 2
                );
            }
        }
    }

    /// <summary>
    /// Returns true only in the default game mode, before the true final boss is discovered, and
    /// when every other boss in that mode has a best victory of 2 or more; one boss at 1, or
    /// unbeaten at -1, gives false.
    /// </summary>
    public static bool ShouldReplaceCurrentBossWithTrueFinalBoss() {
        if (IsTrueFinalBossDiscovered()) return false;
        if (GameModeManager.CurrentGameMode != ConstantsManager.GameModeIndex.defaultGameMode) return false;

        var enumerableBossDataList = ConstantsManager.BossDataIndex.GetBossesInOrder();
        foreach (var currentBossData in enumerableBossDataList) {
            if (currentBossData == ConstantsManager.BossDataIndex.trueFinalBoss) continue;
            var bossVictoriesHighestDifficultyLevel = GetBossVictoryHighestDifficultyLevel(
                bossData: currentBossData,
                gameMode: GameModeManager.CurrentGameMode
            );
            if (bossVictoriesHighestDifficultyLevel < 2) return false;
        }

        return true;
    }

    /// <summary>
    /// Reads a flag that this class only reads; it is false until something stores true under this
    /// key.
    /// </summary>
    public static bool IsTrueFinalBossDiscovered() {
        return SaveManager.GetGlobalValue(
            key: "TrueFinalBossDiscovered",
            defaultValue: false
        );
    }

    /// <summary>
    /// Returns the largest unlock order among the unlocked pages, or -1 when none are unlocked.
    /// </summary>
    public static int GetLatestUnlockedLorePageIndex() {
        var highestIndex = -1;

        // Find the lore page with the highest unlock order
        foreach (var lorePage in UnlockedLorePages) {
            var currentIndex = lorePage.GetUnlockOrder();
            if (currentIndex > highestIndex) {
                highestIndex = currentIndex;
            }
        }

        return highestIndex;
    }

    public static void UnlockLorePage(LorePageScriptableObject lorePage) {
        if (!UnlockedLorePages.Contains(lorePage)) {
            AddValueToGlobalList("UnlockedLorePages", lorePage);
        }

        // Runs even when the page was already unlocked; the achievement needs every page in the
        // ordered list to be stored directly, because this check uses Contains rather than
        // IsLorePageUnlocked.
        if (ConstantsManager.LorePageIndex.lorePageOrder.allLorePages.All(lp => UnlockedLorePages.Contains(lp))) {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.CollectAllStoryPages);
        }
    }

    public static void UnlockAllLorePages() {
        var list = ConstantsManager.LorePageIndex.lorePageOrder.allLorePages;

        // Goes through UnlockLorePage for each page, so the stored list and the achievement check
        // follow the same path as normal unlocks.
        foreach (var lorePage in list) {
            UnlockLorePage(lorePage);
        }
    }

    /// <summary>
    /// IsLorePageUnlocked returns true if the lorePage is unlocked or if a later lore page is unlocked.
    /// </summary>
    public static bool IsLorePageUnlocked(LorePageScriptableObject lorePage) {
        var lorePages = ConstantsManager.LorePageIndex.lorePageOrder.allLorePages;
        var lorePageIndex = ConstantsManager.LorePageIndex.GetLorePageIndex(lorePage);
        // Example: if the page at index 3 is stored, pages 0 to 2 also report unlocked; a page not
        // found in the order (index -1) counts only when stored itself.
        if (lorePageIndex != -1 && UnlockedLorePages.Any(x => ConstantsManager.LorePageIndex.GetLorePageIndex(x) > lorePageIndex))
            return true;

        return UnlockedLorePages.Contains(lorePage);
    }

    public static int GetNumberOfUnlockedLorePagesByType(LorePageScriptableObject.PageType type) {
        var lorePages = ConstantsManager.LorePageIndex.lorePageOrder.allLorePages;
        var count = 0;

        // Counts over the ordered list with IsLorePageUnlocked, so pages implied by a later unlock
        // are included, and stored pages missing from the order are not.
        foreach (var lorePage in lorePages) {
            if (lorePage.pageType == type && IsLorePageUnlocked(lorePage)) {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Difficulty 0 and below are always open; difficulty n needs any creature victory at n-1 or
    /// higher, for example difficulty 3 opens after a win at 2.
    /// </summary>
    public static bool IsDifficultyLevelUnlocked(int difficultyLevel) {
        if (difficultyLevel <= 0) return true;

        return VictoriousCreatures.Any(vc => vc.difficultyLevel >= difficultyLevel - 1);
    }
}

/// <summary>
/// One creature win as stored under the VictoriousCreatures key; creature and difficultyLevel
/// together identify a duplicate.
/// </summary>
public class VictoriousCreature {
    public CreatureScriptableObject creature;
    public int difficultyLevel;
    public DateTime victoryDate;
}

/// <summary>
/// One boss win within a game mode's list; bossData and difficultyLevel together identify a
/// duplicate.
/// </summary>
public class BeatenBoss {
    public BossDataScriptableObject bossData;
    public int difficultyLevel;
}
