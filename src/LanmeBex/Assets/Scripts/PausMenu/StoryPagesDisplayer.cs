/*
 * Runs a lore book in the pause menu with a home page, paged lists of stories or reports, and a
 * single lore page view. currentPageType and currentPageIndex are shared state. List pages spawn
 * one button per entry for a 16-entry slice, 8 in the left column and 8 in the right, and each
 * button opens that page. Next and previous step either between list slices or between unlocked
 * pages of the same kind. The arrow buttons' visibility is recomputed after each load. Instance is
 * set in Awake, and Start fetches the PauseMenuManager on the same object.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class StoryPagesDisplayer : MonoBehaviour
{
    public static StoryPagesDisplayer Instance { get; private set; }

    public enum PageType
    {
        Home,
        /// <summary>
        /// Table shares Home's value, so any check against Home also matches Table.
        /// </summary>
        Table = Home,
        AllStories,
        AllReports,
        SpecificStory,
        SpecificReport
    }

    public PageType CurrentPageType => currentPageType;

    [SerializeField] private GameObject homePage;
    [SerializeField] private GameObject specificLorePage;
    [SerializeField] private GameObject allStoriesPage;

    [SerializeField] private RectTransform allStoriesLeftParent;
    [SerializeField] private RectTransform allStoriesRightParent;

    private CanvasGroup allStoriesLeftParentCanvasGroup;
    private CanvasGroup allStoriesRightParentCanvasGroup;

    [SerializeField] private GameObject lorePageButtonPrefab;
    [SerializeField] private TextMeshProUGUI specificLoreTitle;
    [SerializeField] private TextMeshProUGUI specificLoreDescription;
    [SerializeField] private Image specificLoreIllustration;

    [SerializeField] private Button nextButton;
    [SerializeField] private Button previousButton;

    [SerializeField] private LocalizedString buyTheFullGameToAccessThisPopup;

    /// <summary>
    /// Two half pages make 16 entries per spread.
    /// </summary>
    private const int numberOfButtonsPerHalfPage = 8;

    /// <summary>
    /// Zero-based index of the 16-entry slice. It is reset only by LoadHomePage, so going back from
    /// a single page reopens the same slice.
    /// </summary>
    private int currentPageIndex;
    [SerializeField] private AllLorePagesScriptableObject allLorePagesScriptableObject;

    /// <summary>
    /// Buttons owned here; ClearSpawnedButtons destroys them whenever the view changes.
    /// </summary>
    private List<GameObject> spawnedStoryButtons = new List<GameObject>();
    private PauseMenuManager pauseMenuManager;

    private PageType currentPageType;

    /// <summary>
    /// Anchor for next/previous on single pages; its position within the unlocked list decides
    /// where to step.
    /// </summary>
    private LorePageScriptableObject displayedLorePage;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        pauseMenuManager = GetComponent<PauseMenuManager>();
        allStoriesLeftParentCanvasGroup = allStoriesLeftParent.GetComponent<CanvasGroup>();
        allStoriesRightParentCanvasGroup = allStoriesRightParent.GetComponent<CanvasGroup>();
    }

    public void LoadHomePage()
    {
        homePage.SetActive(true);
        specificLorePage.SetActive(false);
        allStoriesPage.SetActive(false);
        ClearSpawnedButtons();

        currentPageType = PageType.Home;
        currentPageIndex = 0;
        RefreshNextPreviousArrowsVisibility();
    }

    public async void LoadAllStoriesPage()
    {
        // Only the stories list is gated in the demo; the view and state stay unchanged after the
        // warning.
        if (ConstantsManager.DemoConfig.IsDemoVersion)
        {
            await WindowManager.DisplayOkWarning(buyTheFullGameToAccessThisPopup);
            return;
        }

        // The generator runs synchronously up to its one-frame wait, so the buttons exist before
        // the page is shown.
        GenerateAllStoriesPageButtons(allLorePagesScriptableObject.Stories);
        LoadAllLorePagesPage();
        currentPageType = PageType.AllStories;
        RefreshNextPreviousArrowsVisibility();
    }

    public void LoadAllReportsPage()
    {
        GenerateAllStoriesPageButtons(allLorePagesScriptableObject.Reports);
        LoadAllLorePagesPage();
        currentPageType = PageType.AllReports;
        RefreshNextPreviousArrowsVisibility();
    }

    public void OnPressedBackArrow()
    {
        // From a single page, back returns to the list of its own kind at the current slice; from
        // a list it returns home.
        if (currentPageType == PageType.SpecificStory)
            LoadAllStoriesPage();
        else if (currentPageType == PageType.SpecificReport)
            LoadAllReportsPage();
        else
            LoadHomePage();
        pauseMenuManager.ShakeBook();
    }

    private void LoadAllLorePagesPage()
    {
        homePage.SetActive(false);
        specificLorePage.SetActive(false);
        allStoriesPage.SetActive(true);
        pauseMenuManager.ShakeBook();
    }

    private void ClearSpawnedButtons()
    {
        foreach (var button in spawnedStoryButtons) Destroy(button);
        spawnedStoryButtons.Clear();
    }


    private async void GenerateAllStoriesPageButtons(List<LorePageScriptableObject> allStories)
    {
        ClearSpawnedButtons();
        // Start is index*16 and count is min(16, remaining). For example, 20 stories on slice 1
        // gives start 16 and count 4, and an empty list on slice 0 gives no buttons.
        var pageStories = allStories.GetRange(currentPageIndex * numberOfButtonsPerHalfPage * 2,
            Mathf.Min(numberOfButtonsPerHalfPage * 2, allStories.Count - currentPageIndex * numberOfButtonsPerHalfPage * 2));

        for (var index = 0; index < pageStories.Count; index++)
        {
            var story = pageStories[index];
            // Entries 0–7 go to the left column and 8–15 to the right.
            var button = GenerateLorePageButton(story, index < 8 ? allStoriesLeftParent : allStoriesRightParent);
            // story is declared inside the loop, so each listener captures its own page.
            button.GetComponent<Button>().onClick.AddListener(() => { LoadSpecificStoryPage(story); });
            spawnedStoryButtons.Add(button);

            // Without a mouse, the first button gets focus so keyboard or gamepad navigation has a
            // starting point.
            if (index == 0 && !InputManager.Instance.IsUsingMouse)
            {
                button.GetComponent<Button>().Select();
            }
        }

        // Both columns stay invisible for one frame after spawning, then are shown.
        allStoriesLeftParentCanvasGroup.alpha = 0.0f;
        allStoriesRightParentCanvasGroup.alpha = 0.0f;
        await UniTask.DelayFrame(1, PlayerLoopTiming.TimeUpdate);
        allStoriesLeftParentCanvasGroup.alpha = 1.0f;
        allStoriesRightParentCanvasGroup.alpha = 1.0f;
    }

    private void LoadSpecificStoryPage(LorePageScriptableObject story)
    {
        allStoriesPage.SetActive(false);
        specificLorePage.SetActive(true);
        ClearSpawnedButtons();
        pauseMenuManager.ShakeBook();

        specificLoreTitle.text = story.title.GetLocalizedString();
        specificLoreDescription.text = story.description.GetLocalizedString();
        CardIllustrationDisplayer.LoadOffsetedIllustration(specificLoreIllustration,
            story.Illustration);
        // Maps the lore page's own type onto the matching single-page view, which back and
        // next/previous rely on.
        currentPageType = story.pageType == LorePageScriptableObject.PageType.Story
            ? PageType.SpecificStory
            : PageType.SpecificReport;

        displayedLorePage = story;

        RefreshNextPreviousArrowsVisibility();
    }

    private GameObject GenerateLorePageButton(LorePageScriptableObject lorePage, Transform parent)
    {
        GameObject monthButton = Instantiate(lorePageButtonPrefab, parent);
        TextMeshProUGUI titleText = monthButton.GetComponentInChildren<TextMeshProUGUI>();
        ButtonAppearanceManager appearanceManager = monthButton.GetComponent<ButtonAppearanceManager>();

        // A failure while localizing is logged, and the button is still created with whatever text
        // it has.
        try
        {
            monthButton.GetComponentInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference =
                lorePage.title;
            titleText.text = lorePage.title.GetLocalizedString();
        }
        catch (Exception e)
        {
            Debug.LogError($"Error setting title for lore page button: {lorePage} - {e.Message}");
        }

        // Locked pages get a disabled look and a "???" title. The localization component is turned
        // off so it does not replace the placeholder with the real title.
        if (!IsPageUnlocked(lorePage))
        {
            appearanceManager.SetState(ButtonAppearanceManager.State.Disabled);
            monthButton.GetComponentInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>()
                .enabled = false;
            titleText.text = "???";
        }

        monthButton.SetActive(true);
        return monthButton;
    }

    private bool IsPageUnlocked(LorePageScriptableObject lorePage)
    {
        return UnlockablesManager.IsLorePageUnlocked(lorePage);
    }

    private void RefreshNextPreviousArrowsVisibility()
    {
        nextButton.gameObject.SetActive(ShouldShowNextButton());
        previousButton.gameObject.SetActive(ShoulShowPreviousButton());
    }

    /// <summary>
    /// Keeps the original order but skips locked pages, so single-page navigation never lands on a
    /// locked entry.
    /// </summary>
    private List<LorePageScriptableObject> GetUnlockedPages(bool stories)
    {
        List<LorePageScriptableObject> pages = stories
            ? allLorePagesScriptableObject.Stories
            : allLorePagesScriptableObject.Reports;
        List<LorePageScriptableObject> unlockedPages = new List<LorePageScriptableObject>();
        foreach (var page in pages)
            if (IsPageUnlocked(page))
                unlockedPages.Add(page);
        return unlockedPages;
    }

    private bool ShouldShowNextButton()
    {
        if (currentPageType == PageType.Home) return false;

        if (currentPageType == PageType.SpecificStory || PageType.SpecificReport == currentPageType)
        {
            List<LorePageScriptableObject> unlockedPages =
                GetUnlockedPages(currentPageType == PageType.SpecificStory);
            // IndexOf gives -1 when the shown page is not among the unlocked pages. Next then
            // shows whenever at least one page is unlocked.
            int currentIndex = unlockedPages.IndexOf(displayedLorePage);
            return currentIndex < unlockedPages.Count - 1;
        }

        if (currentPageType == PageType.AllStories || currentPageType == PageType.AllReports)
        {
            var allPages = currentPageType == PageType.AllStories
                ? allLorePagesScriptableObject.Stories
                : allLorePagesScriptableObject.Reports;
            
            // With 20 entries, slice 0 checks 16 < 20 and shows next; slice 1 checks 32 < 20 and
            // hides it.
            return (currentPageIndex + 1) * 8 * 2 < allPages.Count;
        }

        return true;
    }

    private bool ShoulShowPreviousButton()
    {
        if (currentPageType == PageType.Home) return false;

        if (currentPageType == PageType.SpecificStory || PageType.SpecificReport == currentPageType)
        {
            List<LorePageScriptableObject> unlockedPages =
                GetUnlockedPages(currentPageType == PageType.SpecificStory);
            int currentIndex = unlockedPages.IndexOf(displayedLorePage);
            return currentIndex > 0;
        }

        if (currentPageType == PageType.AllStories || currentPageType == PageType.AllReports)
        {
            // On list pages, previous appears on any slice after the first.
            return currentPageIndex > 0;
        }

        return true;
    }

    public void LoadNextPage()
    {
        if (currentPageType == PageType.SpecificReport || currentPageType == PageType.SpecificStory)
        {
            List<LorePageScriptableObject> unlockedPages =
                GetUnlockedPages(currentPageType == PageType.SpecificStory);
            int index = unlockedPages.IndexOf(displayedLorePage);
            // Same bound as ShouldShowNextButton, so a call while the arrow is hidden does
            // nothing.
            if (index < unlockedPages.Count - 1)
            {
                displayedLorePage = unlockedPages[index + 1];
                // Reloads the view, which also stores the new page and recomputes the arrows.
                LoadSpecificStoryPage(displayedLorePage);
            }
        }
        else if (currentPageType == PageType.AllReports || currentPageType == PageType.AllStories)
        {
            var allPages = currentPageType == PageType.AllStories
                ? allLorePagesScriptableObject.Stories
                : allLorePagesScriptableObject.Reports;

            if ((currentPageIndex+1) * 8 * 2 < allPages.Count)
            {
                // The index is raised before reloading, because the load methods read it to choose
                // the slice.
                currentPageIndex++;
                if(currentPageType == PageType.AllReports)
                    LoadAllReportsPage();
                else
                    LoadAllStoriesPage();
            }
        }
    }

    public void LoadPreviousPage()
    {
        if (currentPageType == PageType.SpecificReport || currentPageType == PageType.SpecificStory)
        {
            List<LorePageScriptableObject> unlockedPages =
                GetUnlockedPages(currentPageType == PageType.SpecificStory);
            int index = unlockedPages.IndexOf(displayedLorePage);
            // Mirrors LoadNextPage; at the first unlocked page nothing happens.
            if (index > 0)
            {
                displayedLorePage = unlockedPages[index - 1];
                LoadSpecificStoryPage(displayedLorePage);
            }
        }
        else if (currentPageType == PageType.AllReports || currentPageType == PageType.AllStories)
        {
            if (currentPageIndex > 0)
            {
                // Reloading through the list loaders rebuilds the buttons for the earlier 16-entry
                // slice.
                currentPageIndex--;
                if (currentPageType == PageType.AllReports)
                    LoadAllReportsPage();
                else
                    LoadAllStoriesPage();
            }
        }
    }
}
