/*
 * Runs the game mode picker: opening fades in the panel, builds the first page of mode buttons and
 * selects a mode, while closing fades it out and returns controller focus to the title screen.
 * Selecting a mode writes GameModeManager.CurrentGameMode and CurrentRules, shows the mode's text
 * and its first editable rule, and starting hands off to DifficultyMenu if the player's level
 * meets the mode's unlock level. Paging uses two button containers: the page being left is rebuilt
 * in the preview container and slides away while the current container is refilled and slides in,
 * and isInSlidingAnimation blocks paging until that slide ends.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GameModeSelectionMenu : MonoBehaviour
{
    [SerializeField] private Canvas mainPanel;
    [SerializeField] private TextMeshProUGUI gameModeTitleText;
    [SerializeField] private TextMeshProUGUI gameModeDescriptionText;
    [SerializeField] private RectTransform modeDetailsBox;

    [SerializeField] private RectTransform currentButtonsParent;
    [SerializeField] private RectTransform previewButtonsParent;
    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] private GameRuleEditableFieldSelector ruleFieldEditor;
    [SerializeField] private Button nextPageButton;
    [SerializeField] private Button previousPageButton;

    [SerializeField] private LocalizedString buyTheFullGameToAccessThisPopup;

    /// <summary>
    /// Zero-based page index; LoadPageButtons sets it and both page-button checks read it.
    /// </summary>
    private int currentPage;
    private const int maxNumberOfButtonsPerPage = 8;
    private const float slideOvershoot = 1f;
    private const float slideAnimationDuration = .5f;
    /// <summary>
    /// Set when a page slide starts and cleared only in OnFinishSliding, so page presses during a
    /// slide are ignored.
    /// </summary>
    private bool isInSlidingAnimation;
    
    private const DG.Tweening.Ease slideOutEase = DG.Tweening.Ease.OutQuint;
    private const DG.Tweening.Ease slideInEase = DG.Tweening.Ease.OutBack;
    
    /// <summary>
    /// Guards ShowPanel and HidePanel so a repeated call while already open or already closed does
    /// nothing.
    /// </summary>
    private bool isMenuOpen;
    
    public async void ShowPanel()
    {
        if (isMenuOpen) return;
        // In the demo the panel never opens: the warning is awaited and the method returns with
        // isMenuOpen still false.
        if (ConstantsManager.DemoConfig.IsDemoVersion)
        {
            await WindowManager.DisplayOkWarning(buyTheFullGameToAccessThisPopup);
            return;
        }
        isMenuOpen = true;
        // The panel is switched on only after the fade-in completes, so the swap happens behind
        // the fade.
        FadeManager.DestroyFade(await FadeManager.FadeIn(.4f));
        mainPanel.gameObject.SetActive(true);
        GameModeManager.CurrentGameMode = null;
        LoadPageButtons(0);
        // Falls back to the second entry of GetAllGameModes when the current mode equals the
        // default mode, which has no button of its own.
        SelectGameMode(GameModeManager.CurrentGameMode != ConstantsManager.GameModeIndex.defaultGameMode ? GameModeManager.CurrentGameMode : ConstantsManager.GameModeIndex.GetAllGameModes()[1]);
        // Destroy is deferred to the end of the frame, so selecting at once could hit a button
        // from the old page; the short delay lets the rebuild settle first.
        DOVirtual.DelayedCall(.05f, SelectFirstButtonIfPlayingWithController, false);
        await FadeManager.FadeOut(.4f);
    }

    public async void HidePanel()
    {
        if (!isMenuOpen) return;
        // Cleared before any await, so a second call during the fade returns at once.
        isMenuOpen = false;
        if (!InputManager.Instance.IsUsingMouse)
        {
            DOVirtual.DelayedCall(.05f, () => InputManager.SelectGameObject(FindFirstObjectByType<TitleScreen>().GameModeButton.gameObject), false);
        }
        FadeManager.DestroyFade(await FadeManager.FadeIn(.5f));
        mainPanel.gameObject.SetActive(false);
        await FadeManager.FadeOut(.5f);
    }

    public void SelectGameMode(GameModeScriptableObject gameMode)
    {
        gameModeTitleText.text = gameMode.gameModeName.GetLocalizedString();
        gameModeDescriptionText.text = gameMode.description.GetLocalizedString();
        
        // Killing running tweens first keeps rapid selections from stacking shakes and punches on
        // top of each other.
        modeDetailsBox.DOKill();
        modeDetailsBox.DOShakePosition(.2f, 5, 5, 90, false, true, ShakeRandomnessMode.Harmonic);
        modeDetailsBox.DOPunchScale(Vector3.one * 0.025f, .2f, 3, 0.5f);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.click);
        GameModeManager.CurrentGameMode = gameMode;
        // Rules are reset from the mode on every selection, so edits made for a previously
        // selected mode are not carried over.
        GameModeManager.CurrentRules = gameMode.GameRules.Clone();
        
        // Only the first editable rule gets an editor; a null or empty list hides it.
        if (gameMode.editableRules != null && gameMode.editableRules.Count > 0)
        {
            ruleFieldEditor.gameObject.SetActive(true);
            ruleFieldEditor.DisplayEditableField(gameMode.editableRules[0]);
        }
        else
        {
            ruleFieldEditor.gameObject.SetActive(false);
        }
    }

    public void StartNewVanillaRun()
    {
        GameModeManager.CurrentGameMode = ConstantsManager.GameModeIndex.defaultGameMode;
        GameModeManager.CurrentRules = GameModeManager.CurrentGameMode.GameRules.Clone();
        OnStartButtonPressed();
    }
    
    /// <summary>
    /// Locked modes can still be selected from their buttons, and this check is what stops them:
    /// levelUnlock 5 at level 3 plays the error sound and stays on the menu.
    /// </summary>
    public void OnStartButtonPressed()
    {
        if (GameModeManager.CurrentGameMode.levelUnlock > XpManager.CurrentLevel)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
            return;
        }
        FindFirstObjectByType<DifficultyMenu>().ShowDifficultyMenu();
        HidePanel();
    }

    private void LoadPageButtons(int page)
    {
        SpawnBageButtons(page, currentButtonsParent);
        // currentPage must be updated before the two visibility checks, which both read it.
        currentPage = page;
        nextPageButton.gameObject.SetActive(ShouldShowNextPageButton());
        previousPageButton.gameObject.SetActive(ShouldShowPreviousPageButton());
    }
    
    private void SpawnBageButtons(int page, Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
            Destroy(parent.GetChild(i).gameObject);
        List<GameModeScriptableObject> allGameModes = ConstantsManager.GameModeIndex.GetAllGameModes();
        // The default mode never gets a button, so page indices count only the other modes.
        allGameModes.Remove(ConstantsManager.GameModeIndex.defaultGameMode);
        int firstIndex = page * maxNumberOfButtonsPerPage;
        // Caps the page at the end of the list: with 11 remaining modes, page 1 spawns indices 8
        // to 10.
        int lastEncounterToBeSpawned = Mathf.Min(firstIndex + maxNumberOfButtonsPerPage, allGameModes.Count);
        for(int i = firstIndex; i < lastEncounterToBeSpawned; i++)
        {
            var gameMode = allGameModes[i];
            var firstButton = SpawnGameModeButton(gameMode, parent);
            if (i == firstIndex)
            {
                // The first spawned button becomes the down target of the rule editor, linking
                // controller navigation into the page.
                UpdateGameRuleFieldNavigation(firstButton);
            }
        }
    }

    private void UpdateGameRuleFieldNavigation(GamemodeButton buttonToSelectWhenPressingDown)
    {
        Navigation ruleFieldNavigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = buttonToSelectWhenPressingDown.Button
        };
        ruleFieldEditor.GetComponent<BetterButton>().navigation = ruleFieldNavigation;
    }

    public void NextPage()
    {
        if (!ShouldShowNextPageButton() || isInSlidingAnimation)
            return;
        isInSlidingAnimation = true;
        
        // Called before the page index changes, so the preview container gets a copy of the page
        // being left.
        SpawnBageButtons(currentPage, previewButtonsParent);
        // The current container starts one width to the right and slides back to zero while the
        // preview slides left by the same width; only this tween's completion ends the slide.
        currentButtonsParent.anchoredPosition = new Vector2(currentButtonsParent.rect.width, currentButtonsParent.anchoredPosition.y);
        currentButtonsParent.DOAnchorPosX(0, slideAnimationDuration).SetEase(slideInEase, slideOvershoot).OnComplete(OnFinishSliding);
        
        previewButtonsParent.anchoredPosition = new Vector2(0, currentButtonsParent.anchoredPosition.y);
        previewButtonsParent.DOAnchorPosX(-currentButtonsParent.rect.width, slideAnimationDuration).SetEase(slideOutEase);
        
        // Refills the current container with the new page while it is still off-screen.
        LoadPageButtons(currentPage + 1);
    }
    
    private void OnFinishSliding()
    {
        isInSlidingAnimation = false;
        SelectFirstButtonIfPlayingWithController();
    }

    private void SelectFirstButtonIfPlayingWithController()
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            var allButtons = currentButtonsParent.GetComponentsInChildren<GamemodeButton>();
            if (allButtons.Length > 0)
            {
                allButtons[0].Button.Select();
            }
        }
    }

    public void PreviousPage()
    {
        if (!ShouldShowPreviousPageButton() || isInSlidingAnimation)
            return;
        isInSlidingAnimation = true;
        SpawnBageButtons(currentPage, previewButtonsParent);
        // Mirror of NextPage: the new page comes in from the left and the copy of the old one
        // leaves to the right.
        currentButtonsParent.anchoredPosition = new Vector2(-currentButtonsParent.rect.width, currentButtonsParent.anchoredPosition.y);
        currentButtonsParent.DOAnchorPosX(0, slideAnimationDuration).SetEase(slideInEase, slideOvershoot).OnComplete(OnFinishSliding);
        
        previewButtonsParent.anchoredPosition = new Vector2(0, currentButtonsParent.anchoredPosition.y);
        previewButtonsParent.DOAnchorPosX(currentButtonsParent.rect.width, slideAnimationDuration).SetEase(slideOutEase);
        
        LoadPageButtons(currentPage - 1);
    }

    private bool ShouldShowNextPageButton()
    {
        List<GameModeScriptableObject> allGameModes = ConstantsManager.GameModeIndex.GetAllGameModes();
        // Subtracting one discounts the default mode, which SpawnBageButtons leaves out. With 17
        // modes (16 shown), page 0 checks 8 < 16, true, and page 1 checks 16 < 16, false, so there
        // are two full pages.
        return (currentPage + 1) * maxNumberOfButtonsPerPage < allGameModes.Count - 1;
    }
    
    private bool ShouldShowPreviousPageButton()
    {
        return currentPage > 0;
    }
    
    private GamemodeButton SpawnGameModeButton(GameModeScriptableObject gameMode, Transform parent)
    {
        // The component is looked up in the children of the spawned prefab, so it may sit on the
        // root or below it.
        GamemodeButton newButton = Instantiate(buttonPrefab, parent).GetComponentInChildren<GamemodeButton>();
        newButton.DisplayGamemode(gameMode, this);
        return newButton;
    }
}
