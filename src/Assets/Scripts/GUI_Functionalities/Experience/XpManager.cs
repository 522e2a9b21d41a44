/*
 * Keeps the player's level and experience as global save values and works out the XP a run earns,
 * the XP each level needs and how many level-gated unlocks remain. GainXp adds earned XP and
 * carries any overflow through as many level-ups as it covers. When an XpBar is given, it drives
 * that bar and waits for its animations and unlock screens at each step. Every level save goes
 * through SaveLevel, which also checks the level achievements.
 */
using System.Threading.Tasks;
using UnityEngine;

public class XpManager : MonoBehaviour
{
    public const int BASE_XP = 125;

    public static int CurrentLevel => SaveManager.GetGlobalValue("CurrentLevel", 1);
    public static int CurrentExperience => SaveManager.GetGlobalValue("CurrentExperience", 0);

    /// <summary>
    /// Number of experience needed to level up, depends on current level.
    /// </summary>
    public static int GetXpRequiredToLevelUp(int currentLevel)
    {
        // The requirement grows by 25 per level: level 1 needs 250 and level 5 needs 350.
        return 250 + 25 * (currentLevel - 1);
    }

    public static int GetXpToEarn(bool isWin)
    {
        // Example with a difficulty multiplier of 1: a loss after 3 of 6 encounters gives 125 ×
        // 0.5 × 1.5 = 93.75, rounded up to 94. A win gives 125 × 1 × 2 × 1.5 = 375.
        float xpFactor = BASE_XP;
        xpFactor *= DifficultyConfig.CurrentDifficulty.xpMultiplier;

        // The more encounters the players wins, the more xp they earn
        if (DiaryProgressionManager.Instance != null)
        {
            int win = DiaryProgressionManager.Instance.currentEncounterIndex;
            int total = DiaryProgressionManager.Instance.NumberOfEncounters;
            // The progress fraction applies only when a diary progression instance exists.
            // Otherwise the factor stays at its difficulty-scaled value.
            float winFactor = (float)win / total;
            if (isWin)
                winFactor = 1;
            xpFactor *= winFactor;
            Debug.Log($"Won {win} out of {total} battles ({winFactor * 100}%)");
        }
        
        // Winning the game is way better
        xpFactor *= (isWin ? 2 : 1);
        
        // Bonus
        xpFactor *= 1.5f;

        return Mathf.CeilToInt(xpFactor);
    }

    /// <summary>
    /// Counts bosses, level-up cards and game modes whose unlock level is strictly above the given
    /// level.
    /// </summary>
    public static int GetNumberOfUnlocksLeft(int currentLevel)
    {
        int unlocksCounter = 0;
        foreach (var boss in ConstantsManager.BossDataIndex.objectList.Values)
        {
            if (boss.levelUnlock > currentLevel)
            {
                unlocksCounter++;
            }
        }

        foreach (var card in ConstantsManager.CreatureIndex.objectList.Values)
        {
            if (card.IsUnlockableAfterLevelUp && card.LevelToUnlock > currentLevel)
            {
                unlocksCounter++;
            }
        }

        foreach (var gameMode in ConstantsManager.GameModeIndex.objectList.Values)
        {
            if (gameMode.levelUnlock > currentLevel)
            {
                unlocksCounter++;
            }
        }

        return unlocksCounter;
    }

    /// <summary>
    /// Earn experience and possibly level up, even multiple levels from the same xp gain.
    /// </summary>
    public static async Task GainXp(int xpGained, XpBar barDisplay)
    {
        int currentLevel = CurrentLevel;
        int currentXp = CurrentExperience;
        int xpRequiredToLevelUp = GetXpRequiredToLevelUp(currentLevel);

        // With no bar, the gain is applied and saved without animation or unlock screens.
        if (barDisplay != null)
        {
            barDisplay.RefreshXpBarData(currentLevel, GetNumberOfUnlocksLeft(currentLevel), xpGained, currentXp,
                xpRequiredToLevelUp);
            await barDisplay.PlayBarIncreaseAnimation();
        }
        
        currentXp += xpGained;

        // Overflow carries through several levels, e.g. level 1 with 200 XP gaining 400: 600 − 250
        // leaves 350 at level 2 (needs 275), and 350 − 275 leaves 75 at level 3 (needs 300).
        while (currentXp >= xpRequiredToLevelUp)
        {
            currentXp -= xpRequiredToLevelUp;
            currentLevel++;
            xpRequiredToLevelUp = GetXpRequiredToLevelUp(currentLevel);
            
            if (barDisplay != null)
            {
                // Progress is saved before the unlock screens, so the saved level matches what
                // they show.
                SaveManager.SetGlobalValue("CurrentExperience", currentXp);
                SaveLevel(currentLevel);
                await barDisplay.OnLevelUp(currentLevel);
                // After a level-up, the bar starts empty and the leftover XP is passed as the
                // gain, so it animates from zero.
                barDisplay.RefreshXpBarData(currentLevel, GetNumberOfUnlocksLeft(currentLevel), currentXp, 0,
                    xpRequiredToLevelUp);
                await barDisplay.PlayBarIncreaseAnimation();
            }
        }

        // This final save runs whether or not a bar was given.
        SaveManager.SetGlobalValue("CurrentExperience", currentXp);
        SaveLevel(currentLevel);
    }

    private static void SaveLevel(int levelValue)
    {
        SaveManager.SetGlobalValue("CurrentLevel", levelValue);
        HandleAchievements();
    }

    public static void HandleAchievements()
    {
        // Each threshold is checked on its own, so a jump past several thresholds unlocks every
        // one of them. It reads the saved level, so it must run after that save.
        if (CurrentLevel >= 5)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.Level5);
        if (CurrentLevel >= 10)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.Level10);
        if (CurrentLevel >= 15)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.Level15);
        if (CurrentLevel >= 20)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.Level20);
    }

    public static void ForceSetLevel(int levelValue)
    {
        // Experience is reset to zero along with the forced level.
        SaveManager.SetGlobalValue("CurrentExperience", 0);
        SaveLevel(levelValue);
    }
}
