/*
 * Drives the bestiary book, which has a home page, a selector page of creature buttons split into
 * left and right halves, and a detail page for one creature. Creatures are grouped into six
 * categories: four danger levels, specials and bosses. Each category is sorted and cut into
 * spreads of twice numberOfCreaturesPerPage, and LoadPage fills both halves, the arrows and the
 * title for one spread. When the selector is shown, the next and previous arrows move a spread at
 * a time. When the detail page is open they move a creature at a time, crossing into the
 * neighbouring spread or category at either end. categoryIndex, pageIndex, creaturesInPage,
 * spawnedProfiles and selectedCreature are shared state, so LoadPage must have filled a spread
 * before any creature on it is selected or stepped through.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;

public class BestiaryManager : MonoBehaviour
{
    [SerializeField] private RectTransform backArrow;
    [SerializeField] private RectTransform allBestiaryPagesParent;
    [SerializeField] private RectTransform creaturesLeftParent;
    [SerializeField] private RectTransform creaturesRightParent;
    /// <summary>
    /// Instantiated once per creature, so it must have a BestiaryCreatureProfile, a BetterButton
    /// and a Button among its children.
    /// </summary>
    [SerializeField] private GameObject creatureSelectorPrefab;

    [SerializeField] private RectTransform homePage;
    [SerializeField] private RectTransform creatureSelectorPage;
    [SerializeField] private TextMeshProUGUI creatureSelectorPageTitle;
    [SerializeField] private LocalizedString dangerLevelString;
    [SerializeField] private LocalizedString bossesString;
    [SerializeField] private LocalizedString specialString;

    [SerializeField] private BetterButton nextButton;
    [SerializeField] private BetterButton previousButton;

    [SerializeField] private BestiaryCreaturePage creaturePage;

    /// <summary>
    /// Set false by LoadPage and true by LoadHomePage; the back arrow and the bookmark only return
    /// home while it is false.
    /// </summary>
    private bool isInHomePage = true;

    public static BestiaryManager Instance { get; private set; }

    /// <summary>
    /// Used by ShouldShowNext to hide the next arrow on the last spread of the boss category.
    /// </summary>
    private int maxCategoryIndex = 5; // Category indexes 0-3 are for danger level pages, and 4-5 for the special and boss pages, which are max index.

    public bool IsInHomePage { get => isInHomePage; }

    /// <summary>
    /// DangerLevel and Regular share the value 0, so a creature set to either one counts as a
    /// danger-level creature and is kept off the special and boss pages.
    /// </summary>
    public enum BestiaryCategory
    {
        DangerLevel,
        Regular = DangerLevel,
        Boss,
        Special
    }

    public int categoryIndex;
    public int pageIndex;

    /// <summary>
    /// Counts one half of the book, so a full spread holds twice this many: 12 with the default of
    /// 6.
    /// </summary>
    public int numberOfCreaturesPerPage = 6;

    /// <summary>
    /// Holds the profiles under both the left and the right parent; DeleteSpawnedProfiles removes
    /// only those under the parent it is given.
    /// </summary>
    private List<GameObject> spawnedProfiles = new();
    /// <summary>
    /// The creatures of the loaded spread in display order; detail-page stepping moves through this
    /// order by index.
    /// </summary>
    private List<CreatureScriptableObject> creaturesInPage = new();

    private const int specialPageCategoryIndex = 4;
    private const int bossPageCategoryIndex = 5;

    private CreatureScriptableObject selectedCreature;

    private void Awake()
    {
        // A plain static assignment, so if more than one instance exists, the one whose Awake ran
        // last is stored.
        Instance = this;
    }

    public void LoadFirstPageOfCategory(int category)
    {
        LoadPage(category, 0);
        SelectFirstCreature();
    }

    public void LoadNextPage()
    {
        if (creaturePage.IsOpen)
        {
            // While a creature is open, next moves to the following creature of this spread. Past
            // the last one it loads the next spread and opens that spread's first creature.
            int creatureIndex = creaturesInPage.IndexOf(selectedCreature);
            if (creatureIndex < creaturesInPage.Count - 1)
            {
                selectedCreature = creaturesInPage[creatureIndex + 1];
                OpenCreaturePage(selectedCreature);
            }
            else
            {
                LoadNextPageIfAppropriate();
                // LoadPage inside the local function has already replaced creaturesInPage, so
                // index 0 is the first creature of the spread just loaded.
                OpenCreaturePage(creaturesInPage[0]);
            }
        }
        else
        {
            LoadNextPageIfAppropriate();
        }

        void LoadNextPageIfAppropriate()
        {
            // For example, a category with 15 creatures and spreads of 12: from page 0, page 1
            // holds 3, so pageIndex becomes 1. From page 1, page 2 is empty, so the next category
            // opens at page 0.
            if (GetCreaturesForPage(categoryIndex, pageIndex + 1).Count == 0)
            {
                // We've reached the end of a category
                categoryIndex++;
                pageIndex = 0;
                LoadPage(categoryIndex, pageIndex);
                SelectFirstCreature();
            }
            else
            {
                // Just loading the next page (always valid because of previous code)
                pageIndex++;
                LoadPage(categoryIndex, pageIndex);
                SelectFirstCreature();
            }
        }
    }

    public void LoadPreviousPage()
    {
        if (creaturePage.IsOpen)
        {
            int creatureIndex = creaturesInPage.IndexOf(selectedCreature);
            if (creatureIndex > 0)
            {
                selectedCreature = creaturesInPage[creatureIndex - 1];
                OpenCreaturePage(selectedCreature);
            }
            else
            {
                LoadPreviousPageIfAppropriate();
                // The spread loaded by the local function is now in creaturesInPage, so this opens
                // its last creature.
                OpenCreaturePage(creaturesInPage[creaturesInPage.Count - 1]);
            }
        }
        else
        {
            LoadPreviousPageIfAppropriate();
        }

        void LoadPreviousPageIfAppropriate()
        {
            if (pageIndex == 0)
            {
                // Need to move to previous category
                if (categoryIndex == 0)
                {
                    // On the first spread of category 0 nothing is loaded and the current spread
                    // stays.
                    return; // can't go back from here
                }
                else
                {
                    categoryIndex--;
                    // Jumps to the final spread of the earlier category rather than its first.
                    pageIndex = GetLastPageIndexOfCategory(categoryIndex);
                    LoadPage(categoryIndex, pageIndex);
                    SelectLastCreature();
                }
            }
            else
            {
                pageIndex--;
                LoadPage(categoryIndex, pageIndex);
                SelectLastCreature();
            }
        }
    }

    void SelectLastCreature()
    {
        // With the mouse in use, no button is forced into focus. Otherwise the creature is chosen
        // by name, whatever order creaturesInPage is in.
        if (InputManager.Instance.IsUsingMouse) return;

        var lastCreatureInAlphabeticalOrder = creaturesInPage.OrderBy(x => x.CreatureName).Last();
        // Matches a spawned profile by the creature it shows; Find returns null when none matches,
        // and the null check below skips the selection.
        var lastCreatureProfile = spawnedProfiles.Find(x => x.GetComponentInChildren<BestiaryCreatureProfile>().Creature == lastCreatureInAlphabeticalOrder);
        if (lastCreatureProfile != null)
        {
            InputManager.SelectGameObject(lastCreatureProfile.GetComponentInChildren<Button>().gameObject);
        }
    }

    public void SelectFirstCreature()
    {
        if (InputManager.Instance.IsUsingMouse) return;

        var firstCreatureInAlphabeticalOrder = creaturesInPage.OrderBy(x => x.CreatureName).First();
        var firstCreatureProfile = spawnedProfiles.Find(x => x.GetComponentInChildren<BestiaryCreatureProfile>().Creature == firstCreatureInAlphabeticalOrder);
        if (firstCreatureProfile != null)
        {
            InputManager.SelectGameObject(firstCreatureProfile.GetComponentInChildren<Button>().gameObject);
        }
    }

    public void LoadPage(int category, int page)
    {
        // Switches the book from the home page to the selector page before filling it.
        isInHomePage = false;
        homePage.gameObject.SetActive(false);
        creatureSelectorPage.gameObject.SetActive(true);

        // Stored so that later arrow presses, the title and detail-page stepping use the spread
        // shown now.
        categoryIndex = category;
        pageIndex = page;

        creaturesInPage = GetCreaturesForPage(category, page);

        // Example with spreads of 6 per half: 8 creatures give 6 on the left and clamp(2) = 2 on
        // the right; 4 creatures give 4 on the left and clamp(-2) = 0 on the right.
        var creaturesInLeftPage = Mathf.Clamp(creaturesInPage.Count, 0, numberOfCreaturesPerPage);
        var creaturesInRightPage = Mathf.Clamp(creaturesInPage.Count - numberOfCreaturesPerPage, 0, numberOfCreaturesPerPage);
        SpawnCreaturesProfile(creaturesInPage.GetRange(0, creaturesInLeftPage), creaturesLeftParent);
        // With exactly 6 creatures the else branch runs GetRange(6, 0), which spawns nothing but
        // still clears the right parent through SpawnCreaturesProfile.
        if (creaturesInLeftPage < numberOfCreaturesPerPage)
        {
            // No creatures on right page
            DeleteSpawnedProfiles(creaturesRightParent);
        }
        else
        {
            SpawnCreaturesProfile(creaturesInPage.GetRange(numberOfCreaturesPerPage, creaturesInRightPage), creaturesRightParent);
        }

        RefreshNextPreviousButtons(category, page);
        backArrow.gameObject.SetActive(true);
        UpdatePageTitle();

        // Needs a PauseMenuManager on this same GameObject.
        GetComponent<PauseMenuManager>().ShakeBook();
    }

    private void UpdatePageTitle()
    {
        // categoryNumber is used as the list index, so category 0 reads dangerLevels[1];
        // categories 0-3 read entries 1-4.
        var categoryNumber = categoryIndex + 1;
        if (categoryIndex <= specialPageCategoryIndex - 1)
        {
            var list = ConstantsManager.BattleConfig.dangerLevels;
            // The "danger_level" variable is set before the string is read, so the title shows the
            // formatted text.
            EffectsAPI.SetLocalizedStringVariable(dangerLevelString, "danger_level", list[categoryNumber].GetLocalizedString());
            creatureSelectorPageTitle.text = dangerLevelString.GetLocalizedString();
        }
        else if (categoryIndex == specialPageCategoryIndex)
        {
            // The <b> tags are TextMeshPro rich text that bolds the special and boss titles.
            creatureSelectorPageTitle.text = "<b>" + specialString.GetLocalizedString() + "</b>";
        }
        else if (categoryIndex == bossPageCategoryIndex)
        {
            creatureSelectorPageTitle.text = "<b>" + bossesString.GetLocalizedString() + "</b>";
        }
    }

    private void RefreshNextPreviousButtons(int category, int page)
    {
        // Returns false only on page 0 of category 0.
        bool ShouldShowPrevious()
        {
            if (page > 0 || category > 0)
            {
                // If not first page of category 0, then there are more previous pages.
                return true;
            }
            return false;
        }

        bool ShouldShowNext()
        {
            // Checked first, so the last spread of the boss category never shows next, whatever
            // the later checks would return.
            if (category == maxCategoryIndex && page == GetLastPageIndexOfCategory(category))
            {
                return false; // If its the last page of last category, it shouldn't show next.
            }
            else if (GetCreaturesForPage(category, page + 1).Count > 0)
            {
                return true; // If the next page has creatures on it, we should show the arrow.
            }
            else if (GetCreaturesForPage(category, page + 1).Count == 0 && GetCreaturesForPage(category + 1, 0).Count > 0)
            {
                return true; // If it has no creatures, but the next category has creatures on the first page, we should show the arrow.
            }

            return false;
        }

        // On the detail page an arrow also stays visible while the open creature has a neighbour
        // in this spread.
        if (creaturePage.IsOpen)
        {
            int creatureIndex = creaturesInPage.IndexOf(selectedCreature);
            previousButton.gameObject.SetActive(creatureIndex > 0 || ShouldShowPrevious());
            nextButton.gameObject.SetActive(creatureIndex < creaturesInPage.Count - 1 || ShouldShowNext());
        }
        else
        {
            previousButton.gameObject.SetActive(ShouldShowPrevious());
            nextButton.gameObject.SetActive(ShouldShowNext());
        }
    }

    public void OpenCreaturePage(CreatureScriptableObject creature)
    {
        // Loads and shows the creature before hiding the selector, so one page of the book stays
        // shown.
        creaturePage.SetCreature(creature);
        creaturePage.OpenCreaturePage();
        creatureSelectorPage.gameObject.SetActive(false);

        selectedCreature = creature;
        // Runs after selectedCreature is assigned because the refresh reads its index in
        // creaturesInPage.
        RefreshNextPreviousButtons(categoryIndex, pageIndex);
    }


    private void SpawnCreaturesProfile(List<CreatureScriptableObject> creatures, RectTransform parent)
    {
        // Clears this half first so that reloading a spread does not stack old profiles under new
        // ones.
        DeleteSpawnedProfiles(parent);

        foreach (var creature in creatures)
        {
            var profile = Instantiate(creatureSelectorPrefab, parent);
            profile.GetComponentInChildren<BestiaryCreatureProfile>().SetCreature(creature);
            // A C# foreach variable is fresh on each pass, so each button's listener opens its own
            // creature.
            profile.GetComponentInChildren<BetterButton>().onClick.AddListener(() =>
            {
                OpenCreaturePage(creature);
            });
            spawnedProfiles.Add(profile);
        }
    }

    private void DeleteSpawnedProfiles(RectTransform parent)
    {
        // Iterates over a copy because profiles are removed from spawnedProfiles inside the loop.
        foreach (var profile in spawnedProfiles.ToArray())
        {
            if (profile.transform.parent == parent)
            {
                UnityEngine.Object.Destroy(profile);
                spawnedProfiles.Remove(profile);
            }
        }
    }


    private List<CreatureScriptableObject> GetCreaturesForCategory(int category)
    {
        List<CreatureScriptableObject> creatures = new();
        
        // Categories 0-3 map to danger levels 1-4.
        if (category <= specialPageCategoryIndex - 1)
        {
            // Normal danger level creatures
            var dangerLevel = category + 1;
            creatures = GetCreaturesOfDangerLevelInExcludingSpecials(dangerLevel);
        }
        else if (category == specialPageCategoryIndex)
        {
            // Special creatures
            creatures = ConstantsManager.CreatureIndex.GetCreaturesByBestiaryCategory(BestiaryCategory.Special);
        }
        else if (category == bossPageCategoryIndex)
        {
            // Boss creatures
            creatures = ConstantsManager.CreatureIndex.GetCreaturesByBestiaryCategory(BestiaryCategory.Boss);
        }

        // Banned creatures are dropped here for every category.
        creatures.RemoveAll(c => c.isBanned);

        return creatures;
    }

    private List<CreatureScriptableObject> GetCreaturesForPage(int category, int page)
    {
        var creatures = GetCreaturesForCategory(category);
        // Sorted by name first. When the stored categoryIndex is the boss category, the list is
        // sorted again by boss order. List.Sort is unstable, so creatures with the same boss order
        // need not stay in name order.
        creatures.Sort((a, b) => a.CreatureName.CompareTo(b.CreatureName));

        if (categoryIndex == bossPageCategoryIndex)
        {
            creatures.Sort((a, b) => ConstantsManager.BossDataIndex.GetBossCreatureOrder(a).CompareTo(ConstantsManager.BossDataIndex.GetBossCreatureOrder(b)));
        }

        // Example with 6 per half: page 1 covers indices 12 to 23, and with 20 creatures the end
        // clamps to 20, so GetRange(12, 8) returns 8 creatures.
        var startElementIndex = page * numberOfCreaturesPerPage * 2;
        var endElementIndex = startElementIndex + numberOfCreaturesPerPage * 2;

        if (startElementIndex >= creatures.Count)
        {
            // Page requested has no creatures.
            return new List<CreatureScriptableObject>();
        }

        if (endElementIndex >= creatures.Count)
        {
            endElementIndex = creatures.Count;   
        }

        return creatures.GetRange(startElementIndex, endElementIndex - startElementIndex);
    }

    private List<CreatureScriptableObject> GetCreaturesOfDangerLevelInExcludingSpecials(int dangerLevel)
    {
        var creatures = ConstantsManager.CreatureIndex.GetCreaturesByDangerLevel(dangerLevel);
        // Keeps only danger-level creatures, so a special or boss creature appears only on its own
        // page.
        creatures.RemoveAll(c => c.BestiaryCategory != BestiaryCategory.DangerLevel);
        creatures.RemoveAll(c => c.isBanned);
        return creatures;
    }

    private int GetLastPageIndexOfCategory(int category)
    {
        var creatures = GetCreaturesForCategory(category);
        creatures.Sort((a, b) => a.CreatureName.CompareTo(b.CreatureName));
        // Example with 6 per half: 13 creatures give ceil(13 / 12) - 1 = 1, and an empty category
        // gives -1.
        return Mathf.CeilToInt((float)creatures.Count / (numberOfCreaturesPerPage * 2)) - 1;
    }

    public void OnPressedBackArrow()
    {
        // Closes the detail page and returns to the selector, putting focus back on the creature
        // that was open when a mouse is not in use. On the selector it goes home, and on the home
        // page it does nothing.
        if (creaturePage.IsOpen)
        {
            creaturePage.CloseCreaturePage();
            creatureSelectorPage.gameObject.SetActive(true);

            if (!InputManager.Instance.IsUsingMouse)
            {
                var creatureProfile = spawnedProfiles.Find(x => x.GetComponentInChildren<BestiaryCreatureProfile>().Creature == selectedCreature);
                if (creatureProfile != null)
                {
                    InputManager.SelectGameObject(creatureProfile.GetComponentInChildren<Button>().gameObject);
                }
            }
            RefreshNextPreviousButtons(categoryIndex, pageIndex);
        }
        else
        {
            if (!isInHomePage)
            {
                LoadHomePage();
            }
        }
    }

    public void OnPressedBookmark()
    {
        // Does nothing while the book's page container is inactive.
        if (!isInHomePage && allBestiaryPagesParent.gameObject.activeSelf)
        {
            LoadHomePage();
        }
    }

    public void LoadHomePage()
    {
        isInHomePage = true;

        homePage.gameObject.SetActive(true);
        creatureSelectorPage.gameObject.SetActive(false);
        // Also closes the detail page, so going home from a creature leaves no page open on top.
        creaturePage.CloseCreaturePage();

        nextButton.gameObject.SetActive(false);
        previousButton.gameObject.SetActive(false);
        backArrow.gameObject.SetActive(false);

        GetComponent<PauseMenuManager>().ShakeBook();
    }
}
