/*
 * Sends achievement unlocks from game code to a backend handler, here a Steam one, through one
 * component that persists across scenes. Awake keeps the first instance and stores it as Instance,
 * and Start then initializes the handler once per process through a static flag. The static
 * UnlockAchievement needs that Instance to exist. It skips demo builds and saves where the
 * unlock-all switch was used, and it logs a backend failure instead of throwing it.
 */
using System;
using UnityEngine;

public class AchievementsManager : MonoBehaviour
{
    /// <summary>
    /// Each component builds its own handler, but only the one on Instance ever receives unlocks.
    /// </summary>
    private AbstractAchievementsHandler achievementsHandler = new SteamAchievementsHandler();

    private static bool isInitialized = false;

    private static AchievementsManager Instance { get; set; }

    /// <summary>
    /// SteamAchievementsHandler passes each member's name, via ToString, as the Steam achievement
    /// id, so renaming a member changes which achievement is triggered.
    /// </summary>
    public enum Achievement
    {
        WinEasy,
        WinMedium,
        WinHard,
        WinVeryHard,
        BestiaryEncounterAll,
        BestiaryTameAll,
        BestiaryBronzeAll,
        BestiarySilverAll,
        BestiaryGoldAll,
        BestiaryDiamondAll,
        BeatBoss1,
        BeatBoss2,
        BeatBoss3,
        BeatBoss4,
        BeatBoss5,
        Level5,
        Level10,
        Level15,
        Level20,
        CollectAllStoryPages,
        BeetleEvolution,
        UseEmptySyringe,
        SucceedHardTame,
        FailEasyTame,
        TameNoDamage,
        FiftyDamageOneHit,
        KillBossOneTurn,
        GetAbominationInTeam,
        StackNinetyNineEffects,
        BeatBossRush,
        WinNoDeaths,
        TradeLegendary,
        TameALotOfCreaturesInOneBattle,
        UseALotOfItemsInOneBattle,
        DogLover,
        HighWaveInEndless,
        UseSyringesALot,
        GetALotOfMutations
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this); // Keep the instance across scenes
        }
        else
        {
            Destroy(this); // Destroy duplicate instances
        }
    }

    void Start()
    {
        // The flag is static, so the handler is successfully initialized at most once per process
        // even when scenes reload; it is set only after Initialize returns without throwing.
        if (isInitialized)
        {
            return;
        }

        try
        {
            achievementsHandler.Initialize();
        }
        catch (Exception e)
        {
            Debug.LogError("<color=red>Failed to initialize achievements handler: " + e.Message + "</color>");
            return;
        }

        isInitialized = true;
    }

    public static void UnlockAchievement(Achievement achievement)
    {
        if (ConstantsManager.DemoConfig.IsDemoVersion)
        {
            return;
        }

        if (SaveManager.GetGlobalValue("HasUsedUnlockAll", defaultValue: false))
        {
            Debug.Log($"Achievement blocked by the 'unlock all' functionnality: {achievement}");
            return;
        }
        Debug.Log($"<color=green>Achievement unlocked: {achievement}</color>");

        try
        {
            // With no Instance, the null dereference is caught below and logged like any other
            // backend failure.
            Instance.achievementsHandler.UnlockAchivement(achievement);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"<color=red>Failed to unlock achievement {achievement}: {e.Message} {e.InnerException} </color>");
        }
    }

    //just for testing
    private void DebugResetAchievements()
    {
        achievementsHandler.DebugResetAchievements();
    }

}
