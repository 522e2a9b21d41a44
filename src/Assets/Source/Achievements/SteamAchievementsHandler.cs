using System;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

public class SteamAchievementsHandler : AbstractAchievementsHandler
{
    private const int gameAppId = 0; // Steam app id of the full game
    private const int demoAppId = 0; // Steam app id of the demo

    /// <summary>
    /// Initializes the Steam client
    /// </summary>
    public override void Initialize()
    {
        try
        {
            uint appId = gameAppId;
            
            if (ConstantsManager.DemoConfig.IsDemoVersion)
            {
                appId = demoAppId;
            }

            SteamClient.Init(appId, true);
        }
        catch (System.Exception e)
        {
            // Something went wrong - it's one of these:
            //
            //     Steam is closed?
            //     Can't find steam_api dll?
            //     Don't have the right play permissions?
            //
            Debug.LogWarning("Failed to initialize Steamworks: " + e.Message);
        }
    }

    /// <summary>
    /// Calls the Steam API to unlock an achievement
    /// </summary>
    public override void UnlockAchivement(AchievementsManager.Achievement achievement)
    {
        Achievement steamAchievement = new Achievement(achievement.ToString());
        steamAchievement.Trigger();
    }

    /// <summary>
    /// Calls the Steam API to reset all achievements
    /// </summary>
    public override void DebugResetAchievements()
    {
        SteamUserStats.ResetAll(true);
        SteamUserStats.StoreStats(); //flushes the data to Steam so you can resume testing achievements (not for release)
    }
}
