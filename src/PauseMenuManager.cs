/*
 * Runs the in-game journal that serves as the pause menu. Each frame it reads the pause input and
 * decides whether the journal may open. It opens and closes with tweens that run in unscaled time
 * while Time.timeScale is held at 0. Opening chooses a bookmark page and refreshes the unlock-all
 * label, the game-mode name and the upcoming-rewards section, while closing waits for the hide
 * animation before clearing isPaused. The save actions change data through SaveManager, mostly
 * behind a yes/no warning, and then fade to the title scene. SetPause relies on Start having
 * cached the canvas, canvas group and bookmark list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine.InputSystem.UI;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using TMPro;
using DisplayScripts;
using Udar.SceneManager;
using System.Linq;

public class PauseMenuManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance, so other code can reach the menu without a reference.
    /// </summary>
    public static PauseMenuManager instance;

    [SerializeField] GameObject pauseParent;
    [SerializeField] RectTransform journalBase;
    [SerializeField] CanvasGroup darkener;

    [SerializeField] JournalBookmark mapBookmark;
    [SerializeField] JournalBookmark pauseBookmark;
    [SerializeField] JournalBookmark bestiaryBookmark;
    [SerializeField] JournalBookmark battleLogBookmark;
    [SerializeField] JournalBookmark storyBookmark;
    [SerializeField] UnityEngine.Localization.Components.LocalizeStringEvent unlockAllButtonTextSetter;

    [SerializeField] SceneField titleScene;
    [SerializeField] SceneField mapScene;
    [SerializeField] TextMeshProUGUI gameModeNameDisplayer;
    [SerializeField] LocalizedString abandonRunWarning;
    [SerializeField] LocalizedString deleteSaveWarning;
    [SerializeField] LocalizedString unlockAllWarning;
    [SerializeField] LocalizedString restoreSaveWarning;
    [SerializeField] LocalizedString saveAndExitWarningTitle;
    [SerializeField] LocalizedString saveAndExitWarning;
    [SerializeField] LocalizedString unlockAllText;
    [SerializeField] LocalizedString restoreSaveText;
    [SerializeField] UpcomingRewardsDiaryDisplayer upcomingRewardsDiaryDisplayer;

    Canvas rootCanvas;
    CanvasGroup journalBaseCanvasGroup;

    /// <summary>
    /// When true, Update reopens the journal whenever it is closed and CanOpenPanel allows it,
    /// keeps timeScale at 1, and hides the darkener outside the title screen.
    /// </summary>
    public bool ShouldForcePause { get; set; } = false;
    public bool DisableShaking { get; set; } = false;
    /// <summary>
    /// Stays true through the whole hide animation, because SetPause clears it only after that
    /// animation finishes.
    /// </summary>
    bool isPaused;
    List<JournalBookmark> bookmarks = new();
    JournalBookmark selectedBookmark;
    Sequence shakeSequence;
    public bool isOutsideOfBattle = false;
    public bool isTitleScreen = false;

    public bool IsPaused => isPaused;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        rootCanvas = GetComponent<Canvas>();
        journalBaseCanvasGroup = journalBase.GetComponent<CanvasGroup>();
        
        pauseParent.SetActive(false);

        InitializeBookmarks();
    }

    void Update()
    {
        HandleOpenAndCloseInput();
        // The opening path of SetPause has no await, so it runs to the end here and the timeScale
        // 0 it sets is put straight back to 1. While the journal is already open, CanOpenPanel
        // turns this call into a no-op.
        if (ShouldForcePause)
        {
            SetPause(true);
            Time.timeScale = 1f;
        }

        SelectPageButtonWhenPressingRightOnBookmark();
    }

    public bool CanPause()
    {
        // On the title screen the input can only close an open journal, never open it.
        if(isTitleScreen)
        {
            return isPaused;
        }

        if(ShouldForcePause)
        {
            return true;
        }

        return true;
    }

    void HandleOpenAndCloseInput()
    {
        if (CanPause())
        {
            if (InputManager.PauseMapAction.WasPressedThisFrame())
            {
                // Only a mouse user inside a bestiary entry, or on a story page other than the
                // table, has the press ignored. With keyboard or gamepad the press still toggles
                // the journal.
                if(isPaused && InputManager.Instance.IsUsingMouse && IsInASubmenu())
                {
                    // Do not close game if in a submenu
                }
                else
                {
                    SetPause(!isPaused);
                }
            }
        }

        bool IsInASubmenu()
        {
            if(bestiaryBookmark.page.activeSelf && !BestiaryManager.Instance.IsInHomePage)
            {
                return true;
            }

            if(storyBookmark.page.activeSelf && StoryPagesDisplayer.Instance.CurrentPageType != StoryPagesDisplayer.PageType.Table)
            {
                return true;
            }

            return false;
        }
    }

    void SelectPageButtonWhenPressingRightOnBookmark()
    {
        // Acts only while a bookmark tab holds UI focus. Right then jumps into the page of
        // selectedBookmark, which is the chosen page and may differ from the focused tab.
        if(bookmarks.Any(x => x.gameObject == InputManager.Instance.CurrentSelectedUIElement))
        {
            // Right is pressed
            if(!InputManager.Instance.IsUsingMouse && InputManager.WasRightDirectionPressedThisFrame())
            {
                // Select page button of selected bookmark
                GameObject firstPagebutton = selectedBookmark.GetPageFirstButton();
                if(firstPagebutton != null)
                {
                    InputManager.SelectGameObject(firstPagebutton);
                }
            }
        }
    }

    public void ClosePauseMenu() => SetPause(false);

    public async void SaveAndQuit()
    {
        // Is a run save
        if(BoardDisplayManager.Instance != null)
        {
            // Check without deleting save
            if (!await WindowManager.DisplayYesNoWarning(saveAndExitWarning, saveAndExitWarningTitle))
            {
                return;
            }
        }

        // With no BoardDisplayManager present, this quits without confirmation. The run save is
        // not deleted in either case.
        QuitToTitleScreen();
    }

    public async void AbandonRun()
    {
        if (!await WindowManager.DisplayYesNoWarning(abandonRunWarning))
        {
            return;
        }

        // Only the run save is removed and global progress is kept, unlike DeleteSave.
        SaveManager.DeleteRunSave();
        
        QuitToTitleScreen();
    }

    public async void DeleteSave()
    {
        if (!await WindowManager.DisplayYesNoWarning(deleteSaveWarning))
        {
            return;
        }

        // Clears the run save, the global save and the unlock-all backup together, so no earlier
        // backup outlives the wipe.
        SaveManager.DeleteRunSave();
        SaveManager.DeleteGlobalSave();
        SaveManager.DeleteUnlockAllBackupGlobalSave();
        RefreshUnlockAllButtonText();

        if (!isTitleScreen)
        {
            QuitToTitleScreen();
        }

        else
        {
            // The title screen has no scene change, so the continue button is set to Discarded in
            // place, its run save having just been deleted.
            FindFirstObjectByType<TitleScreen>().ContinueButton.SetState(ButtonAppearanceManager.State.Discarded);
        }
    }

    public async void UnlockAll()
    {
        // The flag makes this button a toggle. Once unlock-all has been used, it runs RestoreSave,
        // which asks its own confirmation, refreshes the label itself and stays in the current
        // scene.
        bool isUnlockAllActive = SaveManager.GetGlobalValue("HasUsedUnlockAll", false);
        if(isUnlockAllActive)
        {
            RestoreSave();
            return;
        }

        else
        {
            if (!await WindowManager.DisplayYesNoWarning(unlockAllWarning))
            {
                return;
            }

            // The backup is made before the flag and the unlocks below are written.
            await SaveManager.BackupUnlockAllGlobalSave();

            SaveManager.SetGlobalValue("HasUsedUnlockAll", true);
            XpManager.ForceSetLevel(99);
            UnlockablesManager.UnlockAllCreatures();
            UnlockablesManager.BeatAllBosses();
            UnlockablesManager.UnlockAllLorePages();
            BestiaryManager.Instance.LoadHomePage();
            await SaveManager.SaveToDisk();
        }

        RefreshUnlockAllButtonText();

        // Outside the title screen the change ends with a fade to the title scene. On the title
        // screen the player stays where they are.
        if (!isTitleScreen)
        {
            QuitToTitleScreen();
        }
    }

    async void RestoreSave()
    {
        if(!await WindowManager.DisplayYesNoWarning(restoreSaveWarning))
        {
            return;
        }

        await SaveManager.RestoreUnlockAllGlobalSaveFromBackup();

        // Set after the restore, so the flag ends up false whatever the restored data held.
        SaveManager.SetGlobalValue("HasUsedUnlockAll", false);

        RefreshUnlockAllButtonText();
        BestiaryManager.Instance.LoadHomePage();
    }

    void RefreshUnlockAllButtonText()
    {
        bool isUnlockAllActive = SaveManager.GetGlobalValue("HasUsedUnlockAll", false);
        unlockAllButtonTextSetter.StringReference = isUnlockAllActive ? restoreSaveText : unlockAllText;
    }

    public async void QuitToTitleScreen()
    {
        // Both scene loads first fade in for 0.5 seconds, then load by the SceneField's build
        // index.
        await FadeManager.FadeIn(0.5f);
        SceneManager.LoadScene(titleScene.BuildIndex);
    }

    public async void ReloadMapScene()
    {
        await FadeManager.FadeIn(0.5f);
        SceneManager.LoadScene(mapScene.BuildIndex);
    }
    
    public void TogglePauseIfPossible()
    {
        // Same toggle as the pause input, but without the mouse-submenu check.
        if(CanPause())
        {
            SetPause(!isPaused);
        }
    }

    /// <summary>
    /// Refuses while the journal is already open, while the board is in a non-default display mode,
    /// or during an active battle tutorial. Outside battle it also refuses while the card
    /// selection, item, encounter right-click or tamed-creature menu is open. A missing singleton
    /// never blocks.
    /// </summary>
    public bool CanOpenPanel()
    {
        if(isPaused)
        {
            return false;
        }

        if (BoardDisplayManager.Instance != null && BoardDisplayManager.Instance.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Default)
        {
            return false;
        }

        if(BattleTutorialManager.Instance != null && BattleTutorialManager.Instance.IsTutorialActive)
        {
            return false;
        }

        if(isOutsideOfBattle)
        {
            if(RunManager.Instance != null && RunManager.Instance.CardSelectionMenu.IsMenuOpen)
            {
                return false;
            }

            if(RunManager.Instance != null && RunManager.Instance.ItemsOutsideBattleMenu.IsMenuOpen)
            {
                return false;
            }

            if(EncounterChoiceMenu.Instance != null && EncounterChoiceMenu.Instance.diaryRightClickPanel.IsMenuOpen)
            {
                return false;
            }

            if(TamedCreatureDisplay.Instance != null && TamedCreatureDisplay.Instance.IsMenuOpen)
            {
                return false;
            }
        }

        return true;
    }

    public async void SetPause(bool enable, bool dontPlaySound = false, JournalBookmark bookmarkOverride = null, bool forceSetPause = false)
    {
        // Only opening is gated and closing always proceeds. forceSetPause skips CanOpenPanel,
        // including its already-open check, so a forced call on an open journal reruns the set-up
        // below.
        if(enable && ! CanOpenPanel() && !forceSetPause)
        {
            return;
        }

        // Darkener
        if(!isTitleScreen)
        {
            // Outside the title screen the darkener stays active for both opening and closing
            // unless the pause is forced, so the hide tween can fade it. On the title screen it is
            // active only while opening.
            darkener.gameObject.SetActive(!ShouldForcePause);
        }
        else
        {
            darkener.gameObject.SetActive(enable);
        }



        // Kill tweens
        darkener.DOKill();
        // Stops any unfinished show or hide tween on the darkener and journal, so a quick reopen
        // or close does not leave two tweens fighting over alpha and scale.
        journalBase.DOKill();
        journalBaseCanvasGroup.DOKill();

        // Play out animation
        if(!enable)
        {
            if(!dontPlaySound)
            {
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.closePauseMenu);
            }
                
            // Closing waits for the 0.4-second hide animation. Until it ends, isPaused, the active
            // parent and timeScale 0 all stay in place.
            await PlayHideAnimation();
        }

        // Set state
        isPaused = enable;
        pauseParent?.SetActive(enable);
        if(!isTitleScreen)
        {
            // The title screen never changes timeScale. Elsewhere opening freezes game time, which
            // is why every tween here uses SetUpdate(true).
            Time.timeScale = enable ? 0 : 1;
        }

        // Camera overlay
        rootCanvas.worldCamera = Camera.main;

        // Set up
        if (enable)
        {
            PlayShowAnimation();
            SelectFirstButton();

            JournalBookmark bookmarkToSelect = pauseBookmark;
            // Example: outside battle under a forced pause, or on the title screen, the map tab is
            // shown and chosen. In a normal pause it is hidden and the pause tab is chosen. A
            // bookmarkOverride, such as the bestiary from OpenBestiary, replaces either choice.
            if ((isOutsideOfBattle && ShouldForcePause) || isTitleScreen)
            {
                mapBookmark.gameObject.SetActive(true);
                bookmarkToSelect = mapBookmark;
            }
            else
            {
                mapBookmark.gameObject.SetActive(false);
            }

            battleLogBookmark.gameObject.SetActive(!isOutsideOfBattle);
            if(bookmarkOverride != null)
            {
                bookmarkToSelect = bookmarkOverride;
            }

            RefreshUnlockAllButtonText();

            // Passing false skips ShakeBook, so opening plays no shake or shake sound.
            SelectBookmark(bookmarkToSelect, false);
            RefreshGameModeNameDisplay();

            upcomingRewardsDiaryDisplayer.RefreshUpcomingRewardsSection();
        }
    }

    void RefreshGameModeNameDisplay()
    {
        bool isNormalMode = GameModeManager.CurrentGameMode == ConstantsManager.GameModeIndex.defaultGameMode;
        // The default mode shows an empty label, and any other mode shows its localized name.
        gameModeNameDisplayer.text = isNormalMode ? "" : GameModeManager.CurrentGameMode.gameModeName.GetLocalizedString();
    }

    public void OpenBestiary()
    {
        // Forces the journal open even when CanOpenPanel would refuse, with the bestiary tab
        // chosen.
        SetPause(true, false, bestiaryBookmark, true);
    }

    async void SelectFirstButton()
    {
        // The wait is counted in frames, so timeScale 0 does not stall it. bookmarks[0] is the
        // first tab in hierarchy order, and mouse users get no focus change.
        await UniTask.DelayFrame(1, PlayerLoopTiming.TimeUpdate);

        if(bookmarks.Count > 0 && !InputManager.Instance.IsUsingMouse)
        {
            InputManager.SelectGameObject(bookmarks[0].gameObject);
        }
    }

    void PlayShowAnimation()
    {
        // The journal fades in over 0.15s and shrinks from 1.2 to 1 with overshoot over 0.4s,
        // while the darkener fades in over 0.4s.
        journalBaseCanvasGroup.DOFade(1, 0.15f).From(0).SetUpdate(true);
        journalBase.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack, 1f).From(1.2f).SetUpdate(true);
        darkener.DOFade(1, 0.4f).From(0).SetUpdate(true);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openPauseMenu);
    }

    async Task PlayHideAnimation()
    {
        // Timeline: the darkener fades from 0 to 0.4s, the journal grows to 1.2 from 0 to 0.2s,
        // and its canvas group fades from 0.1 to 0.2s, so the awaited sequence lasts 0.4s.
        Sequence hideSequence = DOTween.Sequence()
            .Append(darkener.DOFade(0f, 0.4f).SetUpdate(true))
            .Join(journalBase.DOScale(Vector3.one * 1.2f, 0.2f).SetEase(Ease.InBack, 1f).SetUpdate(true))
            .Insert(0.1f, journalBaseCanvasGroup.DOFade(0, 0.1f).SetUpdate(true))
            .SetUpdate(true);

        await hideSequence.AsyncWaitForCompletion();
    }

    void InitializeBookmarks()
    {
        bookmarks.Clear();
        bookmarks.AddRange(journalBase.GetComponentsInChildren<JournalBookmark>());

        foreach (var b in bookmarks)
        {
            // Each listener captures its own loop variable, so every tab's button chooses that tab
            // and shakes the book.
            b.GetComponent<Button>().onClick.AddListener(() => SelectBookmark(b));
        }
    }

    public void SelectBookmark(JournalBookmark bookmark, bool playAnimation = true)
    {
        foreach (var b in bookmarks)
        {
            // Exactly one tab is chosen when the argument is in the list. Any other value
            // unchooses them all but still becomes selectedBookmark.
            if(b == bookmark)
            {
                b.Choose();
            }
            else
            {
                b.Unchoose();
            }
        }

        selectedBookmark = bookmark;

        if(playAnimation)
        {
            ShakeBook();
        }
    }

    public void ShakeBook()
    {
        // The early return also silences the shake sound.
        if(DisableShaking)
        {
            return;
        }

        // Completing the previous shake snaps the journal back to its resting position and scale,
        // so rapid tab changes do not stack offsets.
        shakeSequence?.Kill(true);
        shakeSequence = DOTween.Sequence()
            .Append(journalBase.DOShakePosition(0.2f, 5f, 5, 90, fadeOut: true, randomnessMode: ShakeRandomnessMode.Harmonic))
            .Join(journalBase.DOPunchScale(Vector3.one * 0.025f, 0.2f, 3, 0.5f))
            .SetUpdate(true)
            .Play();

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.bookShake);
    }
}
