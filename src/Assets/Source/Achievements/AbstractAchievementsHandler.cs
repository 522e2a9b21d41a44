/*
 * Contract for an achievement backend: set up, unlock one enum achievement, reset all.
 */
using UnityEngine;

public abstract class AbstractAchievementsHandler
{
    public abstract void Initialize();
    public abstract void UnlockAchivement(AchievementsManager.Achievement achievement);
    public abstract void DebugResetAchievements();
}
