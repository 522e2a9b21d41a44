/*
 * Tests the run map: how encounter choices are drawn and kept across a restart, how a chosen
 * encounter's diary event follows its battle, the tutorial sequence, the final boss and endless
 * waves after the last encounter, the feast without usable food, and random talent and curse
 * draws. Scene builds the constants, indexes, encounter list, saved tutorial flag, run manager and
 * the UI prefabs that the diary event page and the encounter menu use. The tests then spawn the
 * diary on the shared event table and drive it through three helpers. ShownChoices waits for a
 * fresh set of choices, Press clicks a button once an event awaits input, and Continue destroys
 * and respawns the diary as a restart would.
 */
using CardEffectsScripts.TalentsScripts;
using CardEffectsScripts.TalentsScripts.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class DiaryTests : GameTest
{
    /// <summary>
    /// Choice objects already returned, so the next ShownChoices waits for a newly spawned set.
    /// </summary>
    private readonly HashSet<EncounterChoice> seen = new();
    /// <summary>
    /// One event table shared by every diary a test spawns; tests fill it before calling Diary.
    /// </summary>
    private readonly DiaryEventTableScriptableObject table = Asset<DiaryEventTableScriptableObject>();
    private BattleConfigScriptableObject config;
    private RunManager run;
    private EncounterChoiceMenu choiceMenu;

    /// <summary>
    /// Every UI object gets a RectTransform first, then the given components, and sits under parent
    /// when one is passed.
    /// </summary>
    private static GameObject Ui(string name, Transform parent = null, params Type[] components)
    {
        var gameObject = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    /// <summary>
    /// Registers the asset under the guid of its type name plus its position, such as
    /// "ItemScriptableObject0". Describe reads these guids back.
    /// </summary>
    private static T Add<T>(AbstractIndex<T> index, T asset) where T : Object
    {
        var entries = Get<List<AbstractIndex<T>.IndexEntry>>(index, "entries");
        entries.Add(new AbstractIndex<T>.IndexEntry { guid = $"{typeof(T).Name}{entries.Count}", asset = asset });
        return asset;
    }

    /// <summary>
    /// Max health doubles as a marker: a creature made here can be told apart by that number.
    /// </summary>
    private CreatureScriptableObject Creature(int maxHealth) => Add(config.creatureIndex, Asset<CreatureScriptableObject>($"{{\"maxHealth\":{maxHealth},\"speed\":1}}"));

    // As loaded by Unity: the effect's serialized fields are filled
    private DiaryEventScriptableObject Event(AbstractDiaryEventBehaviour effect) =>
        Add(config.diaryEventIndex, Object.Instantiate(Asset<DiaryEventScriptableObject>(null, ("eventEffect", effect))));

    /// <summary>
    /// The biome's only creature has max health equal to the slot count, so a choice's first enemy
    /// shows which biome it came from.
    /// </summary>
    private BiomeEncounterScriptableObject Biome(int slots)
    {
        var biome = Asset<BiomeEncounterScriptableObject>(null, ("biome", Asset<BiomeSettingsScriptableObject>()));
        biome.useListAsIsWithoutRandomization = true;
        biome.numberOfSlots = slots;
        biome.creatureTableReference.value.entries.Add(new GenericTable<CreatureScriptableObject>.EncounterTableEntry { item = Creature(slots) });
        return biome;
    }

    // The map scene of a run: constants, saves, the run with its deck, the diary, its event page and encounter menu
    private void Scene(GameRules.BossMode bossMode = GameRules.BossMode.Selected, bool tutorialDone = true, int encounters = 2)
    {
        // Starter and rat selection are turned off so the run begins without those menus.
        var rules = new GameRules { bossMode = bossMode, showStarterSelection = false, showRatSelection = false };
        var mode = Asset<GameModeScriptableObject>(null, ("gameRules", rules));
        config = Constants(c =>
        {
            // Two food rewards per encounter, which is why each choice is asserted to carry 2
            // items.
            c.difficultyConfig = new DifficultyConfig { difficultyData = { new DifficultyConfig.DifficultyData { numberOfFoodRewards = 2 } } };
            c.gameModeIndex = Asset<GameModeIndex>(null, ("defaultGameMode", mode));
            c.creatureIndex = Asset<CreatureIndex>();
            c.itemIndex = Asset<ItemIndex>();
            c.diaryEventIndex = Asset<DiaryEventIndex>();
        });
        Add(config.gameModeIndex, mode);
        // The fade prefab is a UI object with a dark Image child.
        config.fadePrefab = Ui("fade");
        Ui("dark", config.fadePrefab.transform, typeof(Image));
        var encounterList = Asset<EncountersScriptableObject>();
        // Each encounter offers biomes with 1 to 4 slots, weighted 1000 for the 1-slot biome and 1
        // for the others.
        for (int i = 0; i < encounters; i++)
            encounterList.encounters.Add(new EncountersScriptableObject.Encounter
                { weightedBiomes = Enumerable.Range(1, 4).Select(s => new EncountersScriptableObject.WeightedBiome { biomeEncounter = Biome(s), weight = s == 1 ? 1000 : 1 }).ToList() });
        var rewards = new ItemTableReference();
        // Four reward items, each registered in the item index.
        for (int i = 0; i < 4; i++)
            rewards.value.entries.Add(new GenericTable<ItemScriptableObject>.EncounterTableEntry { item = Add(config.itemIndex, Asset<ItemScriptableObject>()) });
        config.encounters = encounterList;
        Spawn<SaveManager>();
        // The tutorial flag is written to disk before the run manager spawns.
        SaveManager.SetGlobalValue("TutorialCompleted", tutorialDone);
        Run(SaveManager.SaveToDisk());
        Spawn<InputManager>();
        var pause = new GameObject("pause");
        pause.SetActive(false);
        // The pause menu is set as the static instance on an inactive object.
        PauseMenuManager.instance = pause.AddComponent<PauseMenuManager>();

        // One frame runs after the run manager spawns, before the menus are built.
        run = Spawn<RunManager>(("config", config), ("mainButtons", Ui("buttons", null, typeof(CanvasGroup)).GetComponent<CanvasGroup>()));
        run.randomRewards = rewards;
        RunFrames(1);

        var menu = Ui("menu", null, typeof(CanvasGroup));
        var cards = Spawn<CardSelectionMenu>(("menuPanel", menu), ("contentParent", menu.transform), ("confirmButton", Ui("confirm", menu.transform)),
            ("randomButton", Ui("random", menu.transform)), ("menuTitle", Ui("title", menu.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()),
            ("nothingToShowText", Ui("nothing", menu.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()),
            ("scrollbarDragDetector", Ui("scroll", menu.transform, typeof(ScrollbarDragDetector)).GetComponent<ScrollbarDragDetector>()));
        var button = Ui("choice", null, typeof(Image), typeof(BetterButton), typeof(CanvasGroup), typeof(ButtonAppearanceManager));
        Ui("label", button.transform, typeof(TextMeshProUGUI));
        var illustration = Ui("illustration", null, typeof(CanvasGroup));
        Ui("image", illustration.transform, typeof(Image));
        // The event page gets a choice-button prefab with a label, a text-block prefab, an
        // illustration holder with an Image and the card selection menu.
        Spawn<DiaryEventManager>(("rightPanel", Ui("page").GetComponent<RectTransform>()), ("buttonChoicePrefab", button),
            ("textBlockPrefab", Ui("text", null, typeof(CanvasGroup), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()),
            ("leftIllustrationParent", illustration.GetComponent<RectTransform>()), ("cardSelectionMenu", cards));

        var choice = Ui("choice", null, typeof(BattleChoiceMenuManager));
        choice.SetActive(false);
        choiceMenu = Spawn<EncounterChoiceMenu>(("panel", Ui("panel").GetComponent<RectTransform>()), ("choicePrefab", choice),
            ("choiceParent", Ui("choices").transform), ("battleNumberIndicator", Ui("number", null, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()),
            ("nextButton", Ui("next", null, typeof(Button)).GetComponent<Button>()), ("previousButton", Ui("previous", null, typeof(Button)).GetComponent<Button>()),
            ("rotatingWheel", Ui("wheel").transform));
        // Only its choosing runs: showing a choice needs the card prefabs
        choiceMenu.gameObject.SetActive(false);
    }


    /// <summary>
    /// A new diary on the shared table; Continue calls it again to mimic a restart.
    /// </summary>
    private DiaryProgressionManager Diary() => Spawn<DiaryProgressionManager>(("diaryEventTable", table));

    // The choices the encounter menu shows next
    private List<EncounterChoice> ShownChoices()
    {
        var shown = Get<Dictionary<EncounterChoice, GameObject>>(choiceMenu, "spawnedChoices");
        RunUntil(() => shown.Count > 0 && !seen.Contains(shown.Keys.First()));
        seen.UnionWith(shown.Keys);
        return shown.Keys.ToList();
    }

    /// <summary>
    /// One line per choice: battle number, slot count, first enemy's max health, event guid and
    /// item guids. This lets choices be compared by value after a restart creates new objects.
    /// </summary>
    private string Describe(List<EncounterChoice> choices) => string.Join("|", choices.Select(c =>
        $"{c.battleNumber} {c.encounterData.numberOfSlots} {c.enemies[0].MaxHealth} {config.diaryEventIndex.GetGuid(c.diaryEvent.EventData)} "
        + string.Join(",", c.items.Select(i => config.itemIndex.GetGuid(i.ItemData)))));

    // Presses a button of the diary event being played, once it waits for the player's choice
    private void Press(int choice)
    {
        AbstractDiaryEventBehaviour effect = null;
        RunUntil(() => (effect = Get<DiaryEventInstance>(DiaryEventManager.Instance, "currentEvent")?.EventEffect) != null
            && Get<TaskCompletionSource<int>>(effect, "completeSelectionTask")?.Task.IsCompleted == false);
        Get<List<GameObject>>(effect, "spawnedButtonChoices")[choice].GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void EncounterChoicesComeFromTheRunSeedAndTheChosenOnesEventFollowsItsBattleAcrossContinues()
    {
        Scene();
        // The first rest event weighs 1000, yet the two choices are asserted to carry different
        // events and encounters.
        for (int i = 0; i < 3; i++)
            table.eventTableEntries.Add(new DiaryEventTableScriptableObject.DiaryEventTableEntry
                { eventScriptableObject = Event(new RestSiteDiaryEvent { healAmount = 3 }), weight = i == 0 ? 1000 : 1 });
        DiaryProgressionManager diary = Diary();
        List<EncounterChoice> choices = ShownChoices();
        Assert.Equal(2, choices.Count);
        Assert.All(choices, c => Assert.Equal(2, c.items.Count));
        Assert.NotEqual(choices[0].diaryEvent.EventData, choices[1].diaryEvent.EventData);
        Assert.NotEqual(choices[0].encounterData, choices[1].encounterData);

        // After a restart the same choices come back, matched by value through Describe.
        diary = Continue(diary);
        Assert.Equal(Describe(choices), Describe(choices = ShownChoices()));
        // One creature has 10 max health at 4 health and another has 3 max health at full.
        run.PlayerCreatures = new List<CreatureInstance> { new(Creature(10)) { CurrentHealth = 4 }, new(Creature(3)) };
        choiceMenu.SelectEncounter(choices[1]);
        RunFrames(3);
        // Choosing the second encounter sets the battle's slot count to that encounter's.
        Assert.Equal(choices[1].encounterData.numberOfSlots, BattleManager.MaxNumberOfSlots);
        diary.OnFinishBattle();
        RunUntil(() => Get<DiaryEventInstance>(DiaryEventManager.Instance, "currentEvent") != null);

        // The event that follows the battle plays again after a restart. Its heal of 3 takes 4 to
        // 7 and leaves the 3-health creature at 3.
        diary = Continue(diary);
        Press(0);
        RunUntil(() => diary.currentEventIndex == 1);
        Assert.Equal(new[] { 7, 3 }, run.PlayerCreatures.Select(c => c.CurrentHealth));
        // The choices then offered are for battle 1.
        Assert.All(ShownChoices(), c => Assert.Equal(1, c.battleNumber));
    }

    // The game quit and started again (with a blank diary page): the run goes on from its save
    private DiaryProgressionManager Continue(DiaryProgressionManager diary)
    {
        // Unity defers Destroy to the end of the frame, so one frame runs after the event is
        // cleared and before the new diary spawns.
        Object.Destroy(diary.gameObject);
        Set(DiaryEventManager.Instance, ("currentEvent", null));
        RunFrames(1);
        return Diary();
    }

    [Fact]
    public void TheTutorialPlaysItsEventsInOrderThenTheFirstRunBegins()
    {
        // The saved flag marks the tutorial as not done, so its events play instead of the
        // encounter choices.
        Scene(tutorialDone: false);
        CreatureScriptableObject forced = Creature(4), first = Creature(6);
        BiomeEncounterScriptableObject battle = Biome(5);
        // The first tutorial event forces a deck of two 4-health creatures against one enemy in a
        // 5-slot battle.
        table.tutorialEvents.Add(Event(new TutorialDiaryEvent { enemyCreatures = { Creature(2) }, playerCreatures = { forced, forced }, forcePlayerDeck = true, battle = battle }));
        table.tutorialEvents.Add(Event(new TutorialDiaryEvent { isFinalTutorial = true, firstRunDeck = { first } }));
        DiaryProgressionManager diary = Diary();
        // Its first button starts the battle, whose 5 slots and forced deck are checked below.
        Press(0);
        RunFrames(3);
        Assert.Equal(5, BattleManager.MaxNumberOfSlots);
        Assert.Equal(new[] { forced, forced }, run.PlayerCreatures.Select(c => c.CreatureData));

        // After the battle, the final tutorial event plays. Its first button marks the tutorial
        // done, offers battle 0 choices and gives a deck of only the 6-health creature.
        diary.OnFinishBattle();
        Press(0);
        Assert.All(ShownChoices(), c => Assert.Equal(0, c.battleNumber));
        Assert.True(SaveManager.IsTutorialCompleted);
        Assert.Equal(first, Assert.Single(run.PlayerCreatures).CreatureData);
    }

    // A run of one encounter: its battle won, its diary event done
    private DiaryProgressionManager WinTheOnlyEncounter(GameRules.BossMode bossMode)
    {
        // With one encounter, winning it ends the list, and what follows depends on the boss mode.
        Scene(bossMode, encounters: 1);
        config.bossDataIndex = Asset<BossDataIndex>();
        // The boss's main encounter has 7 slots, the endless terrain 8 and the abomination
        // generator 9, so each can be told apart.
        Add(config.bossDataIndex, Asset<BossDataScriptableObject>(null, ("mainEncounter", Biome(7))));
        config.endlessRealBattleTerrain = Biome(8);
        config.endlessAbominationGenerator = Biome(9);
        for (int i = 0; i < 2; i++)
            table.eventTableEntries.Add(new DiaryEventTableScriptableObject.DiaryEventTableEntry { eventScriptableObject = Event(new RestSiteDiaryEvent()) });
        table.finalBossEvent = Event(new FinalBossDiaryEvent());
        DiaryProgressionManager diary = Diary();
        choiceMenu.SelectEncounter(ShownChoices()[0]);
        RunFrames(3);
        // The deck is one creature with 8 max health left at 1 health before the battle ends.
        run.PlayerCreatures = new List<CreatureInstance> { new(Creature(8)) { CurrentHealth = 1 } };
        diary.OnFinishBattle();
        // Clicks the first button of the event that follows the won battle.
        Press(0);
        return diary;
    }

    [Fact]
    public void AfterTheLastEncounterTheFinalBossEventHealsThenStartsTheBossBattle()
    {
        DiaryProgressionManager diary = WinTheOnlyEncounter(GameRules.BossMode.Selected);
        // Two more clicks, then the final battle begins with the first boss selected, 7 slots and
        // the creature healed to its 8 max health.
        Press(0);
        Press(0);
        RunUntil(() => diary.IsFinalBattle);
        RunFrames(3);
        Assert.Same(config.bossDataIndex.GetBossesInOrder()[0], BossSelectionMenu.SelectedBoss);
        Assert.Equal(7, BattleManager.MaxNumberOfSlots);
        Assert.Equal(8, run.PlayerCreatures[0].CurrentHealth);
    }

    [Fact]
    public void AnEndlessRunGoesOnToWavesAfterTheLastEncounter()
    {
        // Endless choices are for battle 1 and use the 8-slot terrain, but their enemy has the 9
        // health of the abomination biome.
        WinTheOnlyEncounter(GameRules.BossMode.Endless);
        Assert.All(ShownChoices(), c =>
        {
            Assert.Equal(1, c.battleNumber);
            Assert.Same(config.endlessRealBattleTerrain, c.encounterData);
            Assert.Equal(9, c.enemies[0].MaxHealth);
        });
    }

    [Fact]
    public void TheFeastWithoutFoodLeavesTheRunAsItWas()
    {
        Scene();
        DiaryProgressionManager diary = Diary();
        // Waits for the first choices before the run's items and deck are replaced.
        ShownChoices();
        // The only item has a food effect that cannot tame and accepts every alimentation type.
        var toy = new ItemInstance(Add(config.itemIndex, Asset<ItemScriptableObject>(null, ("itemEffect", new FoodItemEffect { canTame = false, alimentationType = Alimentation.Type.All }))));
        run.PlayerItems = new List<ItemInstance> { toy };
        run.PlayerCreatures = new List<CreatureInstance> { new(Creature(5)) };
        DiaryEventManager.Instance.PlayEvent(new DiaryEventInstance(Event(new FeastDiaryEvent()), "feast"));
        Press(0);
        var cards = DiaryEventManager.Instance.cardSelectionMenu;
        // The feast's first button opens a card menu with no cards, and cancelling it returns to
        // the event.
        RunUntil(() => cards.IsMenuOpen);
        Assert.Empty(cards.SpawnedCards);
        cards.CancelButton();
        // The second button ends the event; the item is still there and max health stays 5.
        Press(1);
        RunUntil(() => diary.currentEventIndex == 1);
        Assert.Same(toy, Assert.Single(run.PlayerItems));
        Assert.Equal(5, run.PlayerCreatures[0].MaxHealth);
    }

    [Fact]
    public void SerumTalentsAndDuplicateCursesAreDrawnOnlyFromWhatTheCreatureMayGain()
    {
        config = Constants(c => c.talentIndex = Asset<TalentIndex>());
        // A curse is stored with talent category 1 and any other talent with category 0.
        TalentScriptableObject Talent(int danger, float weight, bool curse = false) => Add(config.talentIndex,
            Asset<TalentScriptableObject>($"{{\"dangerLevel\":{danger},\"randomnessWeight\":{weight},\"talentCategory\":{(curse ? 1 : 0)}}}"));
        TalentScriptableObject owned = Talent(1, 1000), gained = Talent(2, 1), curse = Talent(1, 1, true), ownedCurse = Talent(1, 1000, true);
        Talent(3, 1000);
        // With the owned talent excluded, the draw yields the 2-danger talent. The second draw
        // returns null when it is owned too, so neither curse nor the 1000-weight danger-3 talent
        // can be drawn with these arguments.
        Assert.Same(gained, DiaryEventAPI.GetRandomTalent(new SeededNumberGenerator("serum"), new List<TalentScriptableObject> { owned }, 1));
        Assert.Null(DiaryEventAPI.GetRandomTalent(new SeededNumberGenerator("serum"), new List<TalentScriptableObject> { owned, gained }, 1));

        var creature = new CreatureInstance(Asset<CreatureScriptableObject>("{\"maxHealth\":3}"));
        creature.Mutations.Add(new TalentMutation(creature, ownedCurse));
        // The creature already has the 1000-weight curse as a mutation, and the draw adds the
        // other curse rather than that one again.
        DiaryEventAPI.AddRandomCurseToCreature(creature, new SeededNumberGenerator("duplicate"));
        Assert.Equal(new[] { ownedCurse, curse }, creature.TalentInstances.Select(t => t.TalentData));
    }
}
