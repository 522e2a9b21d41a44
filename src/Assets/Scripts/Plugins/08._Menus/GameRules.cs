using System;

// The rules a game mode plays a run with; the mode selection menu copies its mode's rules and the player may edit some
[Serializable]
public class GameRules
{
    public enum BossMode
    {
        // The boss picked in the boss selection menu ends the run
        Selected,
        // Every boss, in order, one after the other
        AllSequential,
        // No final boss: waves of endless abominations follow the run's encounters
        Endless
    }

    public BossMode bossMode = BossMode.Selected;
    public bool showBossSelectionMenu = true;
    public bool showStarterSelection = true;
    public bool showRatSelection = true;
    public bool showPlannedDeckSelection;
    public bool giveCardAfterEachBattle;
    public int numberOfCreaturesToChooseFromAfterEachBattle = 3;
    public bool aiControlsPlayerAttacks;
    public int numberOfRetreatsPerTurn = 1;
    public float criticalHitChance;
    public int criticalHitExtraDamage;
    public float battleHealingMultiplicator = 1f;
    public float tamingHealingMultiplicator = 1f;
    public bool applyCurseOnTame;
    // -1: no limit
    public int maxNumberOfTamesPerRun = -1;

    public int GetNumberOfTamesLeft()
    {
        if (maxNumberOfTamesPerRun < 0)
        {
            return int.MaxValue;
        }
        return maxNumberOfTamesPerRun - SaveManager.GetValue("numberOfTamesThisRun", 0);
    }

    public GameRules Clone()
    {
        return (GameRules)MemberwiseClone();
    }
}
