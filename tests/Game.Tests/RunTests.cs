using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Xunit;

public class RunTests : GameTest
{
    private static T Ui<T>(Transform parent = null) where T : Component
    {
        var gameObject = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T));
        gameObject.transform.SetParent(parent);
        return gameObject.GetComponent<T>();
    }

    private static ButtonAppearanceManager Button()
    {
        var button = new GameObject("button", typeof(RectTransform), typeof(Image), typeof(BetterButton), typeof(ButtonAppearanceManager));
        Ui<TextMeshProUGUI>(button.transform);
        return button.GetComponent<ButtonAppearanceManager>();
    }

    private static DifficultyConfig.DifficultyData Difficulty(params ItemScriptableObject[] items) =>
        new() { difficultyName = new LocalizedString(), startingItems = items.ToList() };

    [Fact]
    public void TheTitleMenusStartARunWithTheChosenModeAndUnlockedDifficulty()
    {
        ItemScriptableObject easyItem = Asset<ItemScriptableObject>(), hardItem = Asset<ItemScriptableObject>();
        var vanilla = Asset<GameModeScriptableObject>(null, ("gameRules", new GameRules()));
        var locked = Asset<GameModeScriptableObject>(null, ("gameRules", new GameRules()), ("levelUnlock", 5));
        var endless = Asset<GameModeScriptableObject>(null, ("gameRules", new GameRules { bossMode = GameRules.BossMode.Endless, showBossSelectionMenu = false }));
        var fade = new GameObject("fade");
        Ui<Image>(fade.transform);
        BattleConfigScriptableObject config = Constants(c =>
        {
            c.gameModeIndex = Asset<GameModeIndex>(null, ("defaultGameMode", vanilla));
            c.difficultyConfig = new DifficultyConfig { difficultyData = { Difficulty(easyItem), Difficulty(hardItem, hardItem) } };
            c.fadePrefab = fade;
        });
        Spawn<SaveManager>();
        Spawn<InputManager>();
        var title = Spawn<TitleScreen>(("continueButton", Button()), ("newGameButton", Button().GetComponent<BetterButton>()));
        RunFrames(60);
        SaveManager.SetGlobalValue("TutorialCompleted", true);
        Run(SaveManager.SaveToDisk());

        var editor = new GameObject("rule");
        editor.SetActive(false);
        var modes = Spawn<GameModeSelectionMenu>(("gameModeTitleText", Ui<TextMeshProUGUI>()), ("gameModeDescriptionText", Ui<TextMeshProUGUI>()),
            ("modeDetailsBox", Ui<RectTransform>()), ("ruleFieldEditor", editor.AddComponent<GameRuleEditableFieldSelector>()));
        var lockedPanel = Ui<CanvasGroup>().GetComponent<RectTransform>();
        Ui<LocalizeStringEvent>(lockedPanel);
        var difficultyCanvas = Ui<Canvas>();
        difficultyCanvas.gameObject.SetActive(false);
        var difficulty = Spawn<DifficultyMenu>(("difficultyMenu", difficultyCanvas), ("mural", Ui<RectTransform>()), ("bottomPanel", Ui<RectTransform>()),
            ("upButton", Ui<RectTransform>()), ("downButton", Ui<RectTransform>()), ("difficultyNameText", Ui<TextMeshProUGUI>()),
            ("lockedDifficultyPanel", lockedPanel), ("backButton", Ui<BetterButton>()));

        modes.SelectGameMode(locked);
        modes.OnStartButtonPressed();
        RunFrames(60);
        Assert.False(difficultyCanvas.gameObject.activeSelf);

        modes.SelectGameMode(endless);
        Assert.Same(endless, GameModeManager.CurrentGameMode);
        Assert.NotSame(endless.GameRules, GameModeManager.CurrentRules);
        Assert.Equal(GameRules.BossMode.Endless, GameModeManager.CurrentRules.bossMode);
        modes.OnStartButtonPressed();
        RunUntil(() => difficultyCanvas.gameObject.activeSelf);
        difficulty.MoveMuralDown();
        difficulty.OnPressedStart();
        RunFrames(60);
        Assert.Equal(0, DifficultyConfig.currentDifficultyIndex);
        Assert.NotNull(title);

        SaveManager.SetGlobalValue("VictoriousCreatures", new List<VictoriousCreature> { new() { difficultyLevel = 0 } });
        difficulty.OnPressedStart();
        Assert.Equal(1, DifficultyConfig.currentDifficultyIndex);
        RunUntil(() => title == null);
        Assert.False(SaveManager.HasRunSave());
        var run = Spawn<RunManager>(("config", config));
        RunFrames(1);
        Assert.Equal(new[] { hardItem, hardItem }, run.PlayerItems.Select(i => i.ItemData));
    }
}
