/*
 * Runs the end-of-run victory screen: ShowEndOfRunPanel stops the run timer, fills the title and
 * stats text, plays victory music, saves telemetry, unlocks achievements and animates the panel
 * in. Each press of the continue button then advances pageNumber through a fixed sequence: first
 * the unlocks and XP gain, then the final deck view, then saving and a scene change to the credits
 * or the title screen. The coroutine-like flow relies on async methods awaiting tweens, reward
 * panels and dialogs in turn, so each page finishes before the button reappears.
 */
using Cysharp.Threading.Tasks;
using DG.DeAudio;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sirenix.Utilities;
using Udar.SceneManager;

public class EndOfRunPanelDisplay : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static EndOfRunPanelDisplay Instance { get; private set; }
    public bool IsMenuOpen => mainPanel.activeSelf;

    [SerializeField] TextMeshProUGUI mainTitle;
    [SerializeField] TextMeshProUGUI statsDisplay;

    [SerializeField] LocalizedString mainTitleString;
    [SerializeField] LocalizedString statsString;
    [SerializeField] LocalizedString trueFinalBossStatsString;
    [SerializeField] LocalizedString diaryPagesUnlockTitle;
    [SerializeField] LocalizedString finalDemoInfo;
    [SerializeField] LocalizedString finalDemoTitle;
    [SerializeField] LocalizedString finalDiscord;
    [SerializeField] SceneField creditsScene;
    [SerializeField] SceneField titleScene;

    [SerializeField] Button continueButton; 
    [SerializeField] GameObject mainPanel;
    [SerializeField] DisplayScripts.CardSelectionMenu cardSelectionMenu;

    [SerializeField] DeAudioClipData victoryMusic;

    /// <summary>
    /// Captured in Start before any animation zeroes the button scale; only its x component is used
    /// as the uniform target scale.
    /// </summary>
    Vector3 initialButtonScale = Vector3.one;
    /// <summary>
    /// Chooses which localized stats text ShowEndOfRunPanel shows; the run duration variable is
    /// written only into statsString.
    /// </summary>
    public bool useTrueFinalBossStats = false;
    CanvasGroup mainCanvasGroup;
    /// <summary>
    /// Tracks which step of the post-victory sequence the continue button leads to; reset to 0 each
    /// time the panel is shown.
    /// </summary>
    int pageNumber = 0;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        DeAudioManager.Init();
        // Must run before ShowEndOfRunPanel sets the button scale to zero, or the grow-in tweens
        // would target zero.
        initialButtonScale = continueButton.transform.localScale;
        mainCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
    }

    void Update()
    {
        // Editor-only shortcut for opening the panel without finishing a run.
        if (Input.GetKeyDown(KeyCode.T) && Application.isEditor)
        {
            ShowEndOfRunPanel();
        }
    }

    public async void ShowEndOfRunPanel()
    {
        pageNumber = 0;
        mainTitle.text = mainTitleString.GetLocalizedString();
        // TimeSpan.Hours holds only the hours within the current day, so a run of 1 h 5 min 9 s
        // gives "01:05:09" and whole days are not shown.
        TimeSpan runTime = RunDurationManager.GetRunDuration();
        string localizedTime = $"{runTime.Hours:00}:{runTime.Minutes:00}:{runTime.Seconds:00}";
        // The variable is set before GetLocalizedString so the formatted duration appears in the
        // stats text.
        EffectsAPI.SetLocalizedStringVariable(statsString, "run_duration", localizedTime);
        statsDisplay.text = useTrueFinalBossStats ? trueFinalBossStatsString.GetLocalizedString() : statsString.GetLocalizedString();
        mainPanel.SetActive(true);
        BoardAppearanceManager.Instance.StopMusic(3f);
        PlayVictoryMusic();
        RunDurationManager.StopRunDuration();
        // Run data is saved as a win only in built players, not while testing in the editor.
        if (!Application.isEditor)
            RunTelemetry.SaveRunData(win: true);
        UnlockAchievements();
        // Elements start invisible so the tweens below can reveal them one at a time.
        mainTitle.transform.localScale = Vector3.zero;
        statsDisplay.color = Color.clear;
        continueButton.transform.localScale = Vector3.zero;

        // Each tween is awaited in turn: a 2 s fade, a 1 s title scale, a 1 s delay plus 1 s stats
        // fade, then a 1 s button pop, about 6 s in all.
        await mainCanvasGroup.DOFade(1, 2f).From(0).SetEase(Ease.Linear).AsyncWaitForCompletion();
        await mainTitle.transform.DOScale(1, 1f).From(0).SetEase(Ease.OutSine).AsyncWaitForCompletion();
        await statsDisplay.DOColor(Color.white, 1f).SetDelay(1).From(Color.clear).AsyncWaitForCompletion();
        await continueButton.transform.DOScale(initialButtonScale.x, 1f).From(0).SetEase(Ease.OutBack).AsyncWaitForCompletion();
    }

    void ShowFinalDeck()
    {
        statsDisplay.gameObject.SetActive(false);
        mainTitle.gameObject.SetActive(false);

        // Collects every non-temporary creature the player owned across the run and the current
        // battle, removing duplicates, so the final deck is shown once per creature.
        List<CreatureInstance> finalDeck = new List<CreatureInstance>();
        if (RunManager.Instance != null)
        {
            finalDeck = RunManager.Instance.PlayerCreatures;
            finalDeck.AddRange(RunManager.Instance.PlayerDeadCreatures);
        }
        BattleManager battleManager = FindFirstObjectByType<BattleManager>();
        finalDeck.AddRange(battleManager.BattleState.Player1State.Graveyard);
        finalDeck.AddRange(battleManager.BattleState.Player1State.BoardCreatures.Values);
        finalDeck.AddRange(battleManager.BattleState.Player1State.Hand);
        finalDeck.AddRange(battleManager.BattleState.Player1State.DrawPile);
        finalDeck.AddRange(battleManager.BattleState.Player1State.DiscardPile);
        finalDeck.RemoveAll(x => x.IsTemporary);
        finalDeck = finalDeck.Distinct().ToList();

        // Only creatures still alive are recorded as victorious.
        finalDeck.Where(x => x.CurrentHealth > 0).ForEach(x => UnlockablesManager.AddVictoriousCreature(x.CreatureData));

        UnlockablesManager.AddBeatenBoss(BossSelectionMenu.SelectedBoss, GameModeManager.CurrentGameMode, DifficultyConfig.currentDifficultyIndex);

        var menuSettings = new DisplayScripts.CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 0,
            allowCancel = false
        };
        cardSelectionMenu.gameObject.SetActive(true);
        cardSelectionMenu.AskForCardSelection(finalDeck, menuSettings);
    }

    void UnlockAchievements()
    {
        // The boss rush achievement needs the sequential boss mode on difficulty index 1 or
        // higher.
        if (GameModeManager.CurrentGameMode.GameRules.bossMode == GameRules.BossMode.AllSequential && DifficultyConfig.currentDifficultyIndex >= 1)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.BeatBossRush);

        BattleManager battleManager = FindFirstObjectByType<BattleManager>();
        // No deaths means no dead creatures in the run (discarded ones excluded) and an empty
        // graveyard in the final battle.
        if (RunManager.Instance.GetDeadCreaturesWithoutDiscardedOnes().Count == 0 && battleManager.BattleState.Player1State.Graveyard.Count == 0)
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.WinNoDeaths);

        // Beat the boss on different difficulties achievements
        if (!GameModeManager.IsCurrentGameModeVanilla)
            return;
        // Unlocks every difficulty achievement up to the current one; for example, index 2 unlocks
        // WinEasy, WinMedium and WinHard, and indices above 3 add nothing more.
        for (int diff = 0; diff <= DifficultyConfig.currentDifficultyIndex; diff++)
        {
            AchievementsManager.Achievement? achievement = diff switch
            {
                0 => AchievementsManager.Achievement.WinEasy,
                1 => AchievementsManager.Achievement.WinMedium,
                2 => AchievementsManager.Achievement.WinHard,
                3 => AchievementsManager.Achievement.WinVeryHard,
                _ => null,
            };
            if (achievement.HasValue)
                AchievementsManager.UnlockAchievement(achievement.Value);
        }
    }

    public async void OnOkButtonPressed()
    {
        // In the demo the first press skips page 1, so it goes from 0 straight to 2 and shows the
        // final deck without unlocks or XP.
        pageNumber++;
        if (pageNumber == 1 && ConstantsManager.DemoConfig.IsDemoVersion)
            pageNumber++;


        if (pageNumber == 1)
        {
            // The button is hidden while unlocks and XP play, so it cannot advance the page
            // mid-sequence.
            continueButton.gameObject.SetActive(false);
            await ShowUnlocks();

            // XP
            int xpToEarn = XpManager.GetXpToEarn(isWin: true);
            await ExperiencePanel.Instance.ShowPanel(xpToEarn);
            await UniTask.Delay(200);
            await XpManager.GainXp(xpToEarn, ExperiencePanel.Instance.XpBar);

            continueButton.gameObject.SetActive(true);
            // Pops the button back in with the same animation as the first page.
            await continueButton.transform.DOScale(initialButtonScale.x, 1f).From(0).SetEase(Ease.OutBack).AsyncWaitForCompletion();
        }
        else if (pageNumber == 2)
        {
            ExperiencePanel.Instance.HidePanel();
            ShowFinalDeck();
        }
        else if (pageNumber == 3)
        {
            if (ConstantsManager.DemoConfig.IsDemoVersion)
                await WindowManager.DisplayOkInformation(finalDemoInfo, finalDemoTitle);

            // The flag is written before the prompt, so the invitation is asked only on the first
            // win recorded in the global save.
            if (!SaveManager.GetGlobalValue("HasBeatenTheGame", false))
            {
                SaveManager.SetGlobalValue("HasBeatenTheGame", true);
                await AskToJoinDiscord();
            }

            if (ShouldShowCredits())
            {
                // The credits flag is set before saving to disk so it persists, and the run save
                // is deleted before leaving the scene in both branches.
                SaveManager.SetGlobalValue("HasSeenCredits", true);
                await SaveManager.SaveGlobalDataToDisk();
                SaveManager.DeleteRunSave();
                await PlayCreditsSequence();
            }
            else
            {
                await SaveManager.SaveGlobalDataToDisk();
                SaveManager.DeleteRunSave();
                await SceneManager.LoadSceneAsync(titleScene.BuildIndex);
            }
        }
    }

    async Task ShowUnlocks()
    {
        // Either the boss creatures are listed (when boss pages apply and the main boss is not
        // hidden) or up to two lore pages are unlocked; never both.
        List<CreatureScriptableObject> creatures = new List<CreatureScriptableObject>();
        List<LorePageScriptableObject> pages = new List<LorePageScriptableObject>();

        // Unlock the boss creatures lore pages
        if (ShouldUnlockBossPages())
        {
            // Every encounter creature of the selected boss is discovered and marked victorious,
            // whether or not the main boss is hidden.
            foreach (CreatureScriptableObject creature in BossSelectionMenu.SelectedBoss.GetEncounterCreatures())
            {
                UnlockablesManager.DiscoverCreature(creature);
                UnlockablesManager.AddVictoriousCreature(creature);
            }
        }

        // Unlock the next/current page if not hidden
        if (ShouldUnlockBossPages() && UnlockablesManager.GetCreatureDiscoveryStatus(BossSelectionMenu.SelectedBoss.mainBoss) != CreatureDiscoveryStatusManager.Status.Hidden)
            creatures.Add(BossSelectionMenu.SelectedBoss.mainBoss);
        else
        {
            // Unlock the next page (2x because there is always a page in between)
            for (int i = 0; i < 2; i++)
            {
                // Each pass reads the latest unlocked index afresh, so the second pass depends on
                // the first unlock moving that index forward; a null page at the end of the index
                // is skipped.
                LorePageScriptableObject nextPage = ConstantsManager.LorePageIndex.GetLorePageInOrderAtIndex(UnlockablesManager.GetLatestUnlockedLorePageIndex() + 1);
                if (nextPage != null)
                {
                    UnlockablesManager.UnlockLorePage(nextPage);
                    pages.Add(nextPage);
                }
            }
        }

        string message = string.Empty;

        foreach (CreatureScriptableObject creature in creatures)
            message += "\n- " + creature.CreatureName;
        foreach (LorePageScriptableObject page in pages)
            message += "\n- " + page.title.GetLocalizedString();

        // The reward panel is shown only when at least one item was listed.
        if (message != "")
            await UnlockedRewardPanel.Instance.ShowVictoryUnlock(diaryPagesUnlockTitle.GetLocalizedString(), message);

        // Wait until unlock menu is closed
        await UniTask.WaitUntil(() => !UnlockedRewardPanel.Instance.IsMenuOpen);
        await UniTask.Delay(200);
    }

    bool ShouldUnlockBossPages()
    {
        // In sequential boss mode there is no single selected boss to credit, so boss pages are
        // skipped and ShowUnlocks falls back to lore pages.
        if (GameModeManager.CurrentRules.bossMode == GameRules.BossMode.AllSequential)
            return false;

        if (BossSelectionMenu.SelectedBoss == null)
        {
            Debug.LogError($"Can't unlock boss pages because no boss selected!");
            return false;
        }

        return true;
    }

    bool ShouldShowCredits()
    {
        if (SaveManager.GetGlobalValue<bool>("HasSeenCredits", false))
            return false;

        // End only with last boss, except in the demo
        if (!ConstantsManager.DemoConfig.IsDemoVersion && BossSelectionMenu.SelectedBoss != ConstantsManager.BattleConfig.bossDataIndex.GetBossesInOrder().LastOrDefault())
            return false;

        return true;
    }

    async Task AskToJoinDiscord()
    {
        // Opens TitleScreen.DiscordLink only if the player answers yes.
        if (await WindowManager.DisplayYesNoWarning(finalDiscord))
            Application.OpenURL(TitleScreen.DiscordLink);

        // Waits for the application to regain focus, for example after returning from the opened
        // browser, before the flow continues.
        await UniTask.WaitUntil(() => Application.isFocused);
    }


    async Task PlayCreditsSequence()
    {
        // Transition
        await UniTask.Delay(250);
        // Set before loading so the credits scene does not start its own music over the victory
        // track.
        EndCredits.DontPlayMusic = true;
        await SceneManager.LoadSceneAsync(creditsScene.BuildIndex);
    }

    void PlayVictoryMusic()
    {
        try
        {
            // Errors are logged rather than thrown so a music failure does not stop the panel from
            // showing.
            DeAudioManager.Play(victoryMusic).FadeIn(time: 5f);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
}
