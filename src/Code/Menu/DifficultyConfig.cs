/*
 * Keeps the list of difficulty settings on the config instance reached through ConstantsManager,
 * with a static index that picks the active entry. CurrentDifficulty and GetDifficulty both index
 * that list directly, so currentDifficultyIndex has to stay between 0 and HighestDifficultyIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

// The difficulty levels of a run, from the easiest; the one chosen in the difficulty menu applies to the whole run
[Serializable]
public class DifficultyConfig
{
    [Serializable]
    public class DifficultyData
    {
        public LocalizedString difficultyName;
        public LocalizedString difficultyDescription;
        public Color difficultyColor = Color.white;
        public Sprite victoryStar;
        public Sprite whistle;
        public Sprite whistleOutline;
        public List<ItemScriptableObject> startingItems = new List<ItemScriptableObject>();
        public int numberOfUndosPerBattle;
        public int numberOfFoodRewards;
        public int healAfterBattle;
        public int syringeInfuseDamage;
        public int syringeExtractDamage;
        public float xpMultiplier = 1f;
        public float tamingChanceMultiplier = 1f;
        public float mutationChanceMultiplier = 1f;
        public float noneTalentChanceMultiplier = 1f;
    }

    /// <summary>
    /// Static, so every instance shares it. It is not bounds-checked here, and an index outside
    /// 0..HighestDifficultyIndex makes the list indexer in GetDifficulty throw.
    /// </summary>
    public static int currentDifficultyIndex;

    public List<DifficultyData> difficultyData = new List<DifficultyData>();

    public static DifficultyData CurrentDifficulty => GetDifficulty(currentDifficultyIndex);
    /// <summary>
    /// With four entries this is 3; with an empty list it is -1.
    /// </summary>
    public static int HighestDifficultyIndex => ConstantsManager.DifficultyConfig.difficultyData.Count - 1;

    public static DifficultyData GetDifficulty(int difficultyIndex)
    {
        return ConstantsManager.DifficultyConfig.difficultyData[difficultyIndex];
    }
}
