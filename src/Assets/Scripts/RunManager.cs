/*
 * Keeps the player's run-wide state (living, dead and released creatures, items, and the chosen
 * starter and rat) and moves it in and out of battles, events and saves. A run begins with
 * ShowStartingDeckSelection, which fills the deck through card selection menus and then saves to
 * disk. LoadBattle loads the battle scene additively and hands the deck and items to the battle.
 * OnWonBattle unloads that scene, rebuilds the deck from the final battle state, and then runs the
 * reward menus in a fixed order. SaveDeck and LoadDeck keep the lists in step with SaveManager
 * through events that are subscribed only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Udar.SceneManager;

/// <summary>
/// Singleton that owns the run's deck and drives the between-battle menus; the battle scene reads
/// PlayerCreatures and PlayerItems through Instance.
/// </summary>
public class RunManager : MonoBehaviour
{
    [SerializeField] BattleConfigScriptableObject config;
    public static RunManager Instance { get; private set; }
    /// <summary>
    /// These four values are read from the config asset on every access, so changes to the asset
    /// apply immediately.
    /// </summary>
    private int RewardChoice => config.rewardChoice;
    private int NumberOfRewards => config.numberOfRewards;
    private int HealAfterBattle => config.healAfterBattle;
    private int HealAfterTame => config.healAfterTame;


    public LocalizedString spoilsTitle;
    public LocalizedString selectRewardTitle;
    public LocalizedString releaseCreatureTitle;
    public LocalizedString releaseCreatureWarning;
    public LocalizedString cantReleaseCreatureWarning;
    public LocalizedString selectStarterTitle;
    public LocalizedString selectRatTitle;
    public BiomeEncounterScriptableObject startingHandSettings;
    public BiomeEncounterScriptableObject starterGenerationSettings;
    public BiomeEncounterScriptableObject ratGenerationSettings;
    public ItemTableReference randomRewards;
    public ItemTableReference choiceRewards;
    /// <summary>
    /// Assigning a new list re-runs bestiary discovery and the DogLover check. Changing the list in
    /// place (Add, Remove) skips both, which is why methods that add cards call the two refresh
    /// methods themselves.
    /// </summary>
    public List<CreatureInstance> PlayerCreatures
    {
        get
        {
            return playerCreatures;
        }
        set
        {
            playerCreatures = value;
            RefreshUnlockedBestiaryCreaturesBasedOnDeck();
            RefreshAchievementsBasedOnDeck();
        }
    }
    private List<CreatureInstance> playerCreatures = new();
    /// <summary>
    /// Holds creatures that died in battle and creatures the player released; released ones are
    /// also added to PlayerDiscardedCreatures so the two groups can be told apart.
    /// </summary>
    public List<CreatureInstance> PlayerDeadCreatures { get; set; } = new();
    public List<CreatureInstance> PlayerDiscardedCreatures { get; set; } = new();
    public List<ItemInstance> PlayerItems { get; set; } = new();
    public CreatureInstance selectedStarter;
    public CreatureInstance selectedRat;

    [SerializeField] CardSelectionMenu cardSelectionMenu;
    [SerializeField] ItemsOutsideBattleMenu itemsOutsideBattleMenu;
    public CardSelectionMenu CardSelectionMenu => cardSelectionMenu;
    public ItemsOutsideBattleMenu ItemsOutsideBattleMenu => itemsOutsideBattleMenu;
    [SerializeField] CanvasGroup mainButtons;
    [SerializeField] SceneField battleScene;
    [SerializeField] SceneField eventScene;
    [SerializeField] List<GameObject> disableWhenInBattle = new();
    public void Awake()
    {
        // Each Awake overwrites Instance, so the most recently awakened RunManager is the one
        // other code sees.
        Instance = this;
    }

    void OnEnable()
    {
        SaveManager.OnBeforeSave += SaveDeck;
         SaveManager.OnAfterLoad += LoadDeck;    
    }

    private void Start()
    {
        // Only the items are reset here; creatures are added later through
        // ShowStartingDeckSelection.
        GenerateStartingDeck();
    }

    public void GenerateStartingDeck() {
        PlayerItems = new List<ItemInstance>();  
        DifficultyConfig.CurrentDifficulty.startingItems.ForEach(item => PlayerItems.Add(new ItemInstance(item)));    
    }

    /// <summary>
    /// Lets the player release creatures one at a time. After each pick the method calls itself
    /// again without awaiting, so the menu reopens until the player cancels, and only cancelling
    /// restores the main buttons.
    /// </summary>
    public async void ShowCreaturesButton()
    {
        // Returns without doing anything while either menu is already open, so a second click
        // cannot stack menus.
        if (cardSelectionMenu.IsMenuOpen || itemsOutsideBattleMenu.IsMenuOpen)
        {
            return;
        }

        mainButtons.interactable = false;

        CardSelectionMenu.MenuSettings menuSettings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            allowCancel = true,
            title = releaseCreatureTitle.GetLocalizedString()
        };

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openPile);
        List<CreatureInstance> result = await cardSelectionMenu.AskForCardSelection(PlayerCreatures, menuSettings);

        if (result.Count > 0)
        {
            // Releasing is refused when one creature or fewer remains, so the deck cannot be
            // emptied this way.
            if (PlayerCreatures.Count <= 1)
            {
                await WindowManager.DisplayOkInformation(cantReleaseCreatureWarning);
            }
            else
            {
                var creature = result.First();
                EffectsAPI.SetLocalizedStringVariable(releaseCreatureWarning, "creature_name", creature.CreatureName);
                if (await WindowManager.DisplayYesNoWarning(releaseCreatureWarning))
                {
                    // A released creature leaves the deck, goes into both the dead and discarded
                    // lists, and has its health set to 0. With 0 health, RemoveInvalidCards would
                    // also drop it if it ever returned to PlayerCreatures.
                    PlayerCreatures.Remove(creature);
                    PlayerDeadCreatures.Add(creature);
                    PlayerDiscardedCreatures.Add(creature);
                    creature.CurrentHealth = 0;
                }
            }
            ShowCreaturesButton();

        }
        else
        {
            mainButtons.interactable = true;
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.closePile);
        }

    }

    public async void ShowItemsButton()
    {
        if (cardSelectionMenu.IsMenuOpen || itemsOutsideBattleMenu.IsMenuOpen)
        {
            return;
        }

        mainButtons.interactable = false;

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openInventory);
        await itemsOutsideBattleMenu.DisplayMenu();
        mainButtons.interactable = true;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.closeInventory);
    }

    /// <summary>
    /// Sets the slot count before loading so the battle scene starts with the biome's value. Both
    /// sides are initialized only after the additive load completes. The call with false receives
    /// the enemies, freshly generated biome items and the boss phases; the call with true receives
    /// this run's deck and items with no boss phases.
    /// </summary>
    public async UniTask LoadBattle(List<CreatureInstance> enemies, List<PlayerState.BossPhase> bossPhases, BiomeEncounterScriptableObject biomeEncounter)
    {
        DragDropManager.Instance?.ResetState();

        BattleManager.MaxNumberOfSlots = biomeEncounter.numberOfSlots;

        AsyncOperation op = SceneManager.LoadSceneAsync(battleScene.BuildIndex, LoadSceneMode.Additive);
        op.completed += (op) =>
        {
            DecisionManager.Instance.RequestInitializeBattle(false, enemies,  biomeEncounter.GenerateItems(), bossPhases);
            DecisionManager.Instance.RequestInitializeBattle(true, RunManager.Instance.PlayerCreatures, RunManager.Instance.PlayerItems, new List<PlayerState.BossPhase>());
            disableWhenInBattle.ForEach(x => x.SetActive(false));
            BoardAppearanceManager.Instance.LoadBiomeAppearance(biomeEncounter.biome);
        };
        await op;
    }


    /// <summary>
    /// Unloads the event scene, then re-enables the objects that were hidden when a battle was
    /// loaded.
    /// </summary>
    public void LeaveEvent()
    {
        AsyncOperation op = SceneManager.UnloadSceneAsync(eventScene.BuildIndex);
        op.completed += (op) =>
        {
            Debug.Log("Event scene unloaded");
            disableWhenInBattle.ForEach(x => x.SetActive(true));
        };
    }

    public static void ReloadScene()
    {
        // Clears all DOTween tweens before reloading the active scene, so no tween keeps running
        // against objects from the old scene.
        DG.Tweening.DOTween.Clear(true);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// The steps wait for the battle scene to unload, and their order matters.
    /// CollectSurvivingCreatures replaces PlayerCreatures, so tamed creatures must be added after
    /// it. ResetCreaturesAfterBattle then heals tamed creatures as well. With HealAfterTame 5 and
    /// HealAfterBattle 3, a tamed creature gains 8 health in total. Reward menus are skipped during
    /// the tutorial.
    /// </summary>
    public void OnWonBattle(BattleState battleState)
    {  
        AsyncOperation op = SceneManager.UnloadSceneAsync(battleScene.BuildIndex);
        op.completed += async (op) => {
            disableWhenInBattle.ForEach(x => x.SetActive(true));

            CollectSurvivingCreatures();
            AddNewlyTamedCreatures();
            ResetCreaturesAfterBattle();

            RefreshAchievementsBasedOnDeck();
            // The player's items become a copy of the item list left at the end of the battle, so
            // items used up in battle stay gone.
            PlayerItems = new List<ItemInstance>(battleState.Player1State.Items);

            if (EncounterChoiceMenu.Instance != null) {
                EncounterChoiceMenu.Instance.HideChoices();
                // When the encounter menu exists, the right-click panel and tutorial manager
                // singletons are pointed back at objects outside the battle scene.
                RightClickPanel.Instance = EncounterChoiceMenu.Instance.diaryRightClickPanel;
                BattleTutorialManager.Instance = FindFirstObjectByType<BattleTutorialManager>();
            }

            if(!DiaryProgressionManager.Instance.IsTutorial)
            {
                await ShowEndOfBattleCreatureReward();
                await ShowSpoils();
                await ShowChoiceReward();
            }

            DiaryProgressionManager.Instance.OnFinishBattle();
        };

        // Rebuilds the deck from every zone in the final battle state: board, hand, discard pile
        // and draw pile. Graveyard creatures go to the dead list. Temporary creatures are removed
        // from both lists. RemoveInvalidCards then removes duplicates and any creature with 0 or
        // less health.
        void CollectSurvivingCreatures()
        {
            PlayerDeadCreatures.AddRange(battleState.Player1State.Graveyard);
            PlayerCreatures = new List<CreatureInstance>();
            foreach (KeyValuePair<int, CreatureInstance> kvp in battleState.Player1State.BoardCreatures)
            {
                PlayerCreatures.Add(kvp.Value);
            }

            PlayerCreatures.AddRange(battleState.Player1State.Hand);
            PlayerCreatures.AddRange(battleState.Player1State.DiscardPile);
            PlayerCreatures.AddRange(battleState.Player1State.DrawPile);

            PlayerCreatures.RemoveAll(x => x.IsTemporary);
            PlayerDeadCreatures.RemoveAll(x => x.IsTemporary);

            RemoveInvalidCards();
        }

        void AddNewlyTamedCreatures()
        {
            foreach(var creature in battleState.Player1State.NewlyTamedCreatures) {
                creature.CurrentHealth += HealAfterTame;
                PlayerCreatures.Add(creature);
            }
        }

        // Clears battle-only state from both living and dead creatures, but only living creatures
        // are healed.
        void ResetCreaturesAfterBattle()
        {
            foreach(var creature in PlayerCreatures) {
                creature.CurrentPlayerState = null;
                creature.ClearTokensThatDontStayAfterBattle();
                creature.ResetLimitedUseMoves();
                creature.CurrentHealth += HealAfterBattle;
            }

            foreach(var creature in PlayerDeadCreatures) {
                creature.CurrentPlayerState = null;
                creature.ClearTokensThatDontStayAfterBattle();
                creature.ResetLimitedUseMoves();
            }
        }

        // Shows the rewards chosen by DiaryProgressionManager as a list the player cannot cancel,
        // with maxNumberOfCards 0. All spoils are added to the items whatever the menu returns.
        async Task ShowSpoils()
        {
            mainButtons.interactable = false;
            List<ItemInstance> spoils = DiaryProgressionManager.Instance.SelectedRewards;
            if (spoils.Count > 0)
            {
                CardSelectionMenu.MenuSettings settings = new CardSelectionMenu.MenuSettings
                {
                    title = spoilsTitle.GetLocalizedString(),
                    maxNumberOfCards = 0,
                    allowCancel = false,
                };
                await cardSelectionMenu.AskForCardSelection(spoils, settings);
                
                PlayerItems.AddRange(spoils);
                await UniTask.DelayFrame(1);
                mainButtons.interactable = true;
            }
        }

        // Makes the player pick exactly one reward from a menu that cannot be cancelled. The pick
        // goes to items or to creatures depending on its runtime type. The refresh calls are
        // needed because Add does not run the PlayerCreatures setter.
        async Task ShowChosenRewards(List<CardInstance> rewards)
        {
            if (rewards.Count > 0)
            {
                mainButtons.interactable = false;

                CardSelectionMenu.MenuSettings settings = new CardSelectionMenu.MenuSettings
                {
                    title = selectRewardTitle.GetLocalizedString(),
                    maxNumberOfCards = 1,
                    allowCancel = false,
                };

                var result =  await cardSelectionMenu.AskForCardSelection(rewards, settings);
                CardInstance selectedReward = result[0];
                
                if (selectedReward is ItemInstance item)
                {
                    PlayerItems.Add(item);
                }
                else if (selectedReward is CreatureInstance creature)
                {
                    PlayerCreatures.Add(creature);
                }
                RefreshUnlockedBestiaryCreaturesBasedOnDeck();
                RefreshAchievementsBasedOnDeck();
                await UniTask.DelayFrame(1);
                mainButtons.interactable = true;
            }
        }

        // Builds up to RewardChoice distinct items from the choice table. Each drawn item is
        // blacklisted so it cannot be drawn again, and a null draw is skipped, so the offer can
        // have fewer items than RewardChoice. Whatever the menu returns is added, so an empty
        // result adds nothing.
        async Task ShowChoiceReward()
        {
            if (choiceRewards.value.entries.Count > 0)
            {
                mainButtons.interactable = false;
                List<ItemInstance> chosenRewards = new();
                List<ItemScriptableObject> blacklist = new();
                for (int i = 0; i < RewardChoice; i++)
                {
                    ItemScriptableObject chosenReward = choiceRewards.GetRandomEntryWithBlacklist(blacklist)?.item;
                    if (chosenReward == null) continue;
                    chosenRewards.Add(new ItemInstance(chosenReward));
                    blacklist.Add(chosenReward);
                };

                CardSelectionMenu.MenuSettings settings = new CardSelectionMenu.MenuSettings
                {
                    title = selectRewardTitle.GetLocalizedString(),
                    maxNumberOfCards = 1,
                };

                var result = await cardSelectionMenu.AskForCardSelection(chosenRewards, settings);
                PlayerItems.AddRange(result);
                await UniTask.DelayFrame(1);
                mainButtons.interactable = true;
            }
        }

        async Task ShowEndOfBattleCreatureReward()
        {
            if (GameModeManager.CurrentRules.giveCardAfterEachBattle)
            {
                // Danger level grows by one every two encounters and stays between 1 and 4, using
                // integer division. LatestEncounterNumber 0 gives 1/2+1 = 1, 3 gives 4/2+1 = 3,
                // and 7 gives 8/2+1 = 5, which is clamped to 4.
                int dangerLevel = Mathf.Clamp((DiaryProgressionManager.Instance.LatestEncounterNumber + 1)/ 2 + 1, 1 ,4);
                int numberOfCreaturesToChoose = GameModeManager.CurrentRules.numberOfCreaturesToChooseFromAfterEachBattle;
                await ShowChosenRewards(GetCreaturesChoice(dangerLevel, numberOfCreaturesToChoose).ConvertAll(x => (CardInstance)x));
            }
        }
    }

    /// <summary>
    /// Offers creatures of exactly the given danger level, leaving out bosses and creatures that
    /// are not allowed to appear. Each pick is weighted by randomnessWeight and passes a null seed.
    /// The picked species is then removed from the pool, so one offer never repeats a species.
    /// </summary>
    private List<CreatureInstance> GetCreaturesChoice(int dangerLevel, int numberOfCreaturesToChoose)
    {
        List<CreatureInstance> result = new();
        List<CreatureScriptableObject> allCreatures = ConstantsManager.CreatureIndex.objectList.Values.ToList();
        allCreatures.RemoveAll(x => x.DangerLevel != dangerLevel);
        allCreatures.RemoveAll(x => x.BestiaryCategory == BestiaryManager.BestiaryCategory.Boss);
        allCreatures.RemoveAll(x => !x.IsAllowedToAppear());
        for (int i = 0; i < numberOfCreaturesToChoose; i++)
        {
            CreatureInstance chosenCreature = new CreatureInstance(allCreatures.GetRandomWeightedElementWithSeed(null,c => c.randomnessWeight));
            result.Add(chosenCreature);
            allCreatures.Remove(chosenCreature.CreatureData);
        }
        return result;
    }

    /// <summary>
    /// Starts from an empty deck and applies only the selection steps the current game mode
    /// enables. The planned-deck step runs eight picks in all, two for each danger level from 1 to
    /// 4, and each pick offers three creatures. The deck is saved to disk once every step has
    /// finished.
    /// </summary>
    public async Task ShowStartingDeckSelection()
    {
        PlayerCreatures = new List<CreatureInstance>();   
        mainButtons.interactable = false;

        if(GameModeManager.CurrentRules.showStarterSelection) {
            List<CreatureInstance> starters = starterGenerationSettings.GenerateCreatures();
            await ShowStarterSelection(starters);
        }

        if(GameModeManager.CurrentRules.showRatSelection) {
            List<CreatureInstance> rats = ratGenerationSettings.GenerateCreatures();
            await ShowRatSelection(rats);
        }

        if (GameModeManager.CurrentRules.showPlannedDeckSelection)
        {
            for (int i = 1; i <= 4; i++) {
                for (int j = 0; j < 2; j++){
                    await ShowStarterSelection(GetCreaturesChoice(i,3));
                }
            }
        }
        RefreshUnlockedBestiaryCreaturesBasedOnDeck();
        mainButtons.interactable = true;

        await SaveManager.SaveToDisk();
    }

    /// <summary>
    /// Does nothing if the selection menu is already open, so no starter is added in that case.
    /// Otherwise the player makes one pick that cannot be cancelled, and the chosen creature is
    /// added, shown in the tamed display, and stored as selectedStarter.
    /// </summary>
    private async Task ShowStarterSelection(List<CreatureInstance> generatedStarters)
    {
        if (cardSelectionMenu.IsMenuOpen)
        {
            return;
        }

        CardSelectionMenu.MenuSettings settings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            allowCancel = false,
            showRandomButton = true,
            title = selectStarterTitle.GetLocalizedString(),
            censorFoodPreference = true
        };

        var selection = await cardSelectionMenu.AskForCardSelection(generatedStarters, settings);

        if (selection.Count > 0)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.selectStarterClick);
            PlayerCreatures ??= new List<CreatureInstance>();
            PlayerCreatures.Add(selection.First());
            await TamedCreatureDisplay.Instance.ShowCreatureTamedMenu(selection.First());
            selectedStarter = selection.First();
        }
    }

    /// <summary>
    /// The menu stays open after the pick because dontCloseMenuOnSelection is set, and
    /// ForceCancelSelection closes it once the deck is filled. The deck gets config.numberOfRats
    /// new instances built from the chosen rat's data, while the chosen card itself is kept only as
    /// selectedRat.
    /// </summary>
    private async Task ShowRatSelection(List<CreatureInstance> generatedRats)
    {
        CardSelectionMenu.MenuSettings ratSettings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            allowCancel = false,
            showRandomButton = true,
            title = selectRatTitle.GetLocalizedString(),
            dontCloseMenuOnSelection = true,
            censorFoodPreference = true
        };

        var ratSelection = await cardSelectionMenu.AskForCardSelection(generatedRats, ratSettings);

        if (ratSelection.Count > 0)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.selectStarterClick);
            PlayerCreatures ??= new List<CreatureInstance>();
            var selectedRat = ratSelection.First();
            for(int i = 0; i < config.numberOfRats; i++) {
                PlayerCreatures.Add(new CreatureInstance(selectedRat.CreatureData));
            }
            this.selectedRat = selectedRat;
            cardSelectionMenu.ForceCancelSelection();
        }


    }

    public void RefreshUnlockedBestiaryCreaturesBasedOnDeck()
    {
        // Marks every creature species in the current deck as discovered.
        playerCreatures.ForEach(x => UnlockablesManager.DiscoverCreature(x.CreatureData));
    }

    public void RefreshAchievementsBasedOnDeck()
    {
        // Counts deck creatures whose data is the lantern dog; two gives nothing, and three or
        // more unlocks DogLover.
        if(playerCreatures.Count(x => x.CreatureData == ConstantsManager.BattleConfig.lanternDog) >= 3) {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.DogLover);
        }
    }

    /// <summary>
    /// Uses a counter stored in global save values, not in the per-run save; when the key is absent
    /// the first call stores and returns 1.
    /// </summary>
    public static int IncreaseAndReturnRunNumber()
    {
        int runIndex = SaveManager.GetGlobalValue("RunNumber", 0) + 1;
        SaveManager.SetGlobalValue("RunNumber", runIndex);
        return runIndex;
    }

    public static int GetGlobalRunNumber()
    {
        return SaveManager.GetGlobalValue("RunNumber", 0);
    }

    void SaveDeck()
    {
        // Registered on OnBeforeSave in OnEnable, so the current lists and picks are written under
        // fixed keys just before each save.
        SaveManager.SetValue("PlayerCreatures", PlayerCreatures);
        SaveManager.SetValue("PlayerDeadCreatures", PlayerDeadCreatures);
        SaveManager.SetValue("PlayerDiscardedCreatures", PlayerDiscardedCreatures);
        SaveManager.SetValue("PlayerItems", PlayerItems);
        SaveManager.SetValue("SelectedStarter", selectedStarter);
        SaveManager.SetValue("SelectedRat", selectedRat);
    }

    void LoadDeck()
    {
        // Creatures fall back to an empty list when the key is missing, while the other lists and
        // picks keep their current values. Loaded lists are then cleaned by RemoveInvalidCards.
        PlayerCreatures = SaveManager.GetValue("PlayerCreatures", new List<CreatureInstance>());
        PlayerItems = SaveManager.GetValue("PlayerItems", PlayerItems);
        PlayerDeadCreatures = SaveManager.GetValue("PlayerDeadCreatures", PlayerDeadCreatures);
        PlayerDiscardedCreatures = SaveManager.GetValue("PlayerDiscardedCreatures", PlayerDiscardedCreatures);
        RemoveInvalidCards();

        selectedStarter = SaveManager.GetValue("SelectedStarter", selectedStarter);
        selectedRat = SaveManager.GetValue("SelectedRat", selectedRat);
    }

    /// <summary>
    /// The recovered amount is measured as the change in CurrentHealth instead of being taken from
    /// healValue, so it matches what the property actually stores. Each heal trigger runs in turn;
    /// an exception from one is logged and does not stop the rest.
    /// </summary>
    public async Task HealCardOutsideOfBattle(HealContext healContext)
    {
        CreatureInstance target = healContext.target;
        int healValue = healContext.healValue;
        int previousHp = target.CurrentHealth;
        target.CurrentHealth += healValue;
        healContext.recoveredHpAfterHeal = target.CurrentHealth - previousHp;        

        foreach (IHealTrigger effect in target.GetTriggers<IHealTrigger>())
        {
            try
            {
                await effect.OnAfterReceivedHealOutsideOfBattle(healContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnHealCardOutsideOfBattle trigger: {e} {e.StackTrace}");
            }
        }
    }

    /// <summary>
    /// Returns creatures that died without being released by the player, as a new list that the
    /// caller may modify.
    /// </summary>
    public List<CreatureInstance> GetDeadCreaturesWithoutDiscardedOnes() {
        List<CreatureInstance> result = new(PlayerDeadCreatures);
        result.RemoveAll(c => PlayerDiscardedCreatures.Contains(c));
        return result;
    }

    private void RemoveInvalidCards() {
        // Distinct uses CreatureInstance equality to drop repeated entries. Only the living deck
        // is filtered by health; the dead list is only de-duplicated.
        PlayerCreatures = PlayerCreatures.Distinct().ToList();
        PlayerDeadCreatures = PlayerDeadCreatures.Distinct().ToList();
        PlayerCreatures.RemoveAll(c => c.CurrentHealth <= 0);
    }

    void OnDisable()
    {
        // Unsubscribes the handlers registered in OnEnable, so a disabled manager does not write
        // or read save data.
        SaveManager.OnBeforeSave -= SaveDeck;
        SaveManager.OnAfterLoad -= LoadDeck;
    }
}
