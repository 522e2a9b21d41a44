/*
 * Drives a vertically scrolling difficulty picker. Opening it runs a fade out and back in, and
 * between the two fades it restores the last index from PlayerPrefs, snaps the mural to that index
 * and then slides the bottom panel in. Up or down input, or scrolling, changes selectedIndex,
 * saves it, slides the bottom panel away and tweens the mural. When the mural tween completes,
 * ShowPanels brings the panel back and refreshes the name, color, lock panel and arrows. Start
 * applies the index to DifficultyConfig only when GetLockType reports Unlocked, and isMenuOpen
 * gates input and blocks repeated show or hide calls.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class DifficultyMenu : MonoBehaviour
{
    private enum LockType
    {
        Unlocked,
        LockedBecauseOfPreviousDifficulty,
        LockedBecauseItsTheDemo
    }
    
    [SerializeField]
    private Canvas difficultyMenu;

    [SerializeField]
    private RectTransform mural;

    [SerializeField]
    private RectTransform leftPanel;

    [SerializeField]
    private RectTransform bottomPanel;

    [SerializeField]
    private TMPro.TextMeshProUGUI difficultyNameText;

    [SerializeField]
    private RectTransform upButton;

    [SerializeField]
    private RectTransform downButton;

    [SerializeField]
    private BetterButton backButton;

    [SerializeField]
    private RectTransform lockedDifficultyPanel;

    [SerializeField]
    private LocalizedString lockedBecauseOfPreviousDifficultyText;

    [SerializeField]
    private LocalizedString lockedBecauseItsTheDemoText;
    
    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;

    public Vector2 bottomPanelDisplacement;

    /// <summary>
    /// Mural Y offset per difficulty index; with 720, index 2 sits at the initial Y plus 1440.
    /// </summary>
    public float muralMoveDistance = 720f;
    
    /// <summary>
    /// Read through on every access and indexed directly by selectedIndex, so it needs an entry for
    /// every index from 0 to 3 that the up and down limits allow.
    /// </summary>
    public List<DifficultyConfig.DifficultyData> difficultyData => ConstantsManager.DifficultyConfig.difficultyData;

    private int selectedIndex;
    private CanvasGroup menuCanvasGroup;

    /// <summary>
    /// Captured in Start; every mural position is computed relative to it, so Start must run before
    /// the menu is first shown.
    /// </summary>
    private Vector3 initialMuralAnchoredPosition;
    private Vector2 initialBottomPanelAnchoredPosition;

    private bool isMenuOpen;

    private void Start()
    {
        menuCanvasGroup = difficultyMenu.GetComponent<CanvasGroup>();
        initialBottomPanelAnchoredPosition = bottomPanel.anchoredPosition;
        initialMuralAnchoredPosition = mural.anchoredPosition;
        
        // The arrows bob forever in opposite directions, 2 units over 0.75 s and back; the
        // blendable move lets this combine with other moves on the same transforms.
        upButton.DOBlendableLocalMoveBy(Vector3.up * -2f, 0.75f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        downButton.DOBlendableLocalMoveBy(Vector3.up * 2f, 0.75f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    private void Update()
    {
        if (isMenuOpen)
        {
            // Cancel is ignored while a WindowManager window is open, so a cancel press meant for
            // that window does not also close this menu.
            if (InputManager.CancelAction.WasPressedThisFrame() && !WindowManager.IsWindowOpen)
            {
                HideDifficultyMenu();
            }
            
            if (InputManager.WasUpDirectionPressedThisFrame() || InputManager.HasScrolledUpThisFrame())
            {
                MoveMuralUp();
            }
            
            if (InputManager.WasDownDirectionPressedThisFrame() || InputManager.HasScrolledDownThisFrame())
            {
                MoveMuralDown();
            }
        }
    }

    public void OnPressedStart()
    {
        // A locked selection only plays the wrong-action sound, so DifficultyConfig keeps whatever
        // index it had before.
        if (GetLockType() != LockType.Unlocked)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
            return;
        }
        
        ApplyDifficulty();
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.click);
        
        if (GameModeManager.CurrentRules.showBossSelectionMenu)
        {
            // HideDifficultyMenu is async void and clears isMenuOpen before its first await, so
            // the boss menu is shown right away while the fade is still starting.
            HideDifficultyMenu();

            FindFirstObjectByType<BossSelectionMenu>().ShowPanel();
        }
        else
        {
            FindFirstObjectByType<TitleScreen>().NewGame();
        }
    }
    
    public async void ShowDifficultyMenu()
    {
        if (isMenuOpen)
        {
            //animation is already in motion
            return;
        }
        
        // Before the tutorial is done the picker is skipped and the current selectedIndex is
        // applied; that value is 0 unless the menu was opened earlier.
        if (!SaveManager.IsTutorialCompleted)
        {
            ApplyDifficulty();
            FindFirstObjectByType<TitleScreen>().NewGame();
            return;
        }
        
        // Set before the first await so a second call during the fade returns early.
        isMenuOpen = true;

        FadeManager.DestroyFade(await FadeManager.FadeIn(0.4f));

        difficultyMenu.gameObject.SetActive(true);
        
        // Snapped rather than tweened so the menu opens already sitting on the last chosen
        // difficulty, defaulting to index 0.
        selectedIndex = PlayerPrefs.GetInt("LastSelectedDifficulty", 0);
        ForceMuralPositionBasedOnIndex();
        RefreshDifficultyDisplay();
        
        await FadeManager.FadeOut(0.4f);
        
        ShowPanels();

        // Only keyboard or gamepad users get an initial selection, on the back button.
        if (!InputManager.Instance.IsUsingMouse)
        {
            backButton.Select();
        }
    }

    public async void HideDifficultyMenu()
    {
        if (!isMenuOpen)
        {
            //animation is already in motion, or we are already closed
            return;
        }
        
        // Cleared first so input polling stops at once and repeated calls during the fade exit.
        isMenuOpen = false;

        FadeManager.DestroyFade(await FadeManager.FadeIn(0.5f));
        
        difficultyMenu.gameObject.SetActive(false);

        await FadeManager.FadeOut(0.5f);
    }

    private bool CanGoUp()
    {
        return selectedIndex > 0;
    }

    private bool CanGoDown()
    {
        // The upper bound is fixed at index 3, giving four stops regardless of how many entries
        // difficultyData holds.
        return selectedIndex < 3;
    }

    public void MoveMuralDown()
    {
        if (!CanGoDown())
        {
            return;
        }

        // The display refresh is not done here; it waits for the mural tween's OnComplete via
        // ShowPanels.
        SetSelectedIndex(selectedIndex + 1);
        HidePanels();
        MoveMuralToIndexPosition();
    }

    public void MoveMuralUp()
    {
        if (!CanGoUp())
        {
            return;
        }

        SetSelectedIndex(selectedIndex - 1);
        HidePanels();
        MoveMuralToIndexPosition();
    }

    /// <summary>
    /// Each change is saved immediately, so reopening restores it even if Start was never pressed.
    /// </summary>
    private void SetSelectedIndex(int index)
    {
        selectedIndex = index;
        PlayerPrefs.SetInt("LastSelectedDifficulty", selectedIndex);
    }

    public void ApplyDifficulty()
    {
        DifficultyConfig.currentDifficultyIndex = selectedIndex;
    }

    private void MoveMuralToIndexPosition()
    {
        // Killing without completing drops the pending OnComplete of an earlier tween, so rapid
        // presses reveal the panels only once, for the final index.
        mural.DOKill();
        // For example index 3 with a distance of 720 tweens to the initial Y plus 2160 over 0.5 s.
        mural.DOAnchorPosY(initialMuralAnchoredPosition.y + (muralMoveDistance * selectedIndex), 0.5f).OnComplete(ShowPanels);
    }

    private void ForceMuralPositionBasedOnIndex()
    {
        mural.anchoredPosition = initialMuralAnchoredPosition + Vector3.up * ((float)selectedIndex * muralMoveDistance);
    }

    private void RefreshButtons()
    {
        upButton.gameObject.SetActive(CanGoUp());
        downButton.gameObject.SetActive(CanGoDown());
    }

    private LockType GetLockType()
    {
        // The demo check comes first, so a level that is demo-blocked reports the demo reason even
        // if it is also not unlocked.
        if (ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.DemoConfig.BlockedDifficultyLevels.Contains(selectedIndex))
        {
            return LockType.LockedBecauseItsTheDemo;
        }
        
        if (!UnlockablesManager.IsDifficultyLevelUnlocked(selectedIndex))
        {
            return LockType.LockedBecauseOfPreviousDifficulty;
        }

        return LockType.Unlocked;
    }

    private void RefreshDifficultyDisplay()
    {
        difficultyNameText.text = difficultyData[selectedIndex].difficultyName.GetLocalizedString();
        difficultyNameText.color = difficultyData[selectedIndex].difficultyColor;

        if (GetLockType() == LockType.Unlocked)
        {
            HideLockedPanel();
        }
        else
        {
            ShowLockedPanel(GetLockType());
        }

        RefreshButtons();
    }

    private void HideLockedPanel()
    {
        // Killing first stops a running show fade and a pending hide completion, so a show right
        // after a hide is not deactivated by the older tween.
        lockedDifficultyPanel.GetComponent<CanvasGroup>().DOKill();
        lockedDifficultyPanel.GetComponent<CanvasGroup>().DOFade(0f, 0.25f).OnComplete(() =>
        {
            lockedDifficultyPanel.gameObject.SetActive(false);
        });
    }

    private void ShowLockedPanel(LockType lockType)
    {
        lockedDifficultyPanel.gameObject.SetActive(true);
        lockedDifficultyPanel.GetComponent<CanvasGroup>().DOKill();
        lockedDifficultyPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);

        // Chooses the message by lock reason; the child LocalizeStringEvent displays whichever
        // reference is assigned.
        lockedDifficultyPanel.GetComponentInChildren<LocalizeStringEvent>().StringReference = lockType == LockType.LockedBecauseItsTheDemo ? lockedBecauseItsTheDemoText : lockedBecauseOfPreviousDifficultyText;
    }

    private void MovePanel(RectTransform panel, Vector3 destination, float duration)
    {
        panel.transform.DOKill();
        // Unscaled update lets the panel tweens play even when Time.timeScale is 0, unlike the
        // mural tween.
        panel.DOAnchorPos(destination, duration).SetUpdate(true);
    }

    private void ShowPanels()
    {
        MovePanel(bottomPanel, initialBottomPanelAnchoredPosition, moveInDuration);
        RefreshDifficultyDisplay();
    }

    private void HidePanels()
    {
        // Slides the panel off by bottomPanelDisplacement from its rest position and fades out the
        // lock panel while the mural moves.
        MovePanel(bottomPanel, initialBottomPanelAnchoredPosition + bottomPanelDisplacement, moveAwayDuration);

        HideLockedPanel();
    }

    public void ShowDifficultyInformationPanel()
    {
        WindowManager.DisplayOkInformation(difficultyData[selectedIndex].difficultyDescription, difficultyData[selectedIndex].difficultyName);
    }
}
