/*
 * Drives a run through the diary with two counters, the encounter index and the event index, plus
 * the queued diary event and the kind of battle in progress. Each public entry point hands its
 * work to Proceed, which runs an async step and logs any failure. Most steps end in Continue,
 * which saves, then plays a diary event or offers encounter choices and loads the chosen battle;
 * the battle's end comes back through OnFinishBattle. SaveProgress and LoadProgress mirror this
 * state into the save through SaveManager's events, hooked in OnEnable and unhooked in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

// The run's progress through the diary (kept in the run save): encounters, their diary events, then the final boss
public class DiaryProgressionManager : MonoBehaviour
{
    /// <summary>
    /// Kept so OnFinishBattle knows where to go next; None between battles.
    /// </summary>
    private enum BattleType
    {
        None,
        Encounter,
        EventFight,
        Boss
    }

    /// <summary>
    /// Set in Awake; a later instance replaces an earlier one.
    /// </summary>
    public static DiaryProgressionManager Instance { get; private set; }

    public DiaryEventTableScriptableObject diaryEventTable;
    /// <summary>
    /// Public so Unity serializes them and hidden from the inspector; during a run their values
    /// come from the save in LoadProgress.
    /// </summary>
    [HideInInspector] public int currentEncounterIndex;
    [HideInInspector] public int currentEventIndex;
    [HideInInspector] public List<SimplifiedEncounterDecision> encounterDecisionsThatWereMade = new List<SimplifiedEncounterDecision>();

    /// <summary>
    /// The diary event to play next; null means none is queued, and Continue then looks for the
    /// final boss event or offers an encounter.
    /// </summary>
    private DiaryEventInstance currentEvent;
    private BattleType currentBattle;

    public EncountersScriptableObject encounters => ConstantsManager.BattleConfig.encounters;
    public string RunSeed { get; private set; }
    public EncounterChoice SelectedChoice { get; private set; }
    public bool IsTutorial => !SaveManager.IsTutorialCompleted;
    public int NumberOfEncounters => encounters.encounters.Count;
    /// <summary>
    /// Prefers the selected choice's battle number, since OnFinishBattle has already advanced the
    /// counter after an encounter.
    /// </summary>
    public int LatestEncounterNumber => SelectedChoice?.battleNumber ?? currentEncounterIndex;
    /// <summary>
    /// New ItemInstances are built from each reward's ItemData on every read; the list is empty
    /// with no choice or no items.
    /// </summary>
    public List<ItemInstance> SelectedRewards =>
        SelectedChoice?.items?.ConvertAll(item => new ItemInstance(item.ItemData)) ?? new List<ItemInstance>();
    /// <summary>
    /// Example: with three bosses in order under AllSequential, only currentBossRushIndex 2 or more
    /// counts as final; under any other boss mode every boss battle is final.
    /// </summary>
    public bool IsFinalBattle => currentBattle == BattleType.Boss
        && (GameModeManager.CurrentRules.bossMode != GameRules.BossMode.AllSequential
            || SaveManager.GetValue("currentBossRushIndex", 0) >= ConstantsManager.BossDataIndex.GetBossesInOrder().Count - 1);

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // The matching removal in OnDisable keeps a disabled manager from writing to or reading
        // from the save.
        SaveManager.OnBeforeSave += SaveProgress;
        SaveManager.OnAfterLoad += LoadProgress;
    }

    private void Start()
    {
        // Runs after Awake and OnEnable, so LoadProgress is already hooked when the save is read.
        LoadSavedProgress();
    }

    // Reads the run save and goes on from where it stopped; without a run in it, starts a new run
    public void LoadSavedProgress()
    {
        Proceed(async () =>
        {
            await SaveManager.LoadFromDisk();
            // The run's duration starts counting here, on top of any saved offset set in
            // LoadProgress.
            RunDurationManager.StartRunDuration();
            // RunSeed is only set by LoadProgress from a saved run or by StartNewRun, so null here
            // means there is no run to resume.
            if (RunSeed == null)
            {
                await StartNewRun();
            }
            // A resumed run and a new run both go on through Continue.
            await Continue();
        });
    }

    public void LoadNextEvent()
    {
        currentEvent = null;
        // In the tutorial this index picks the next tutorial event; elsewhere it feeds the seeds
        // of queued events.
        currentEventIndex++;
        Proceed(Continue);
    }

    public void StartSpecificEncounter(List<CreatureInstance> enemies, List<PlayerState.BossPhase> bossPhases, BiomeEncounterScriptableObject battle)
    {
        // EventFight, so OnFinishBattle ends the event rather than queueing an encounter's diary
        // event.
        Proceed(() => StartBattle(BattleType.EventFight, enemies, bossPhases, battle));
    }

    public void StartFinalBossBattle()
    {
        // The first boss in order stands in when none was selected.
        BossSelectionMenu.SelectedBoss ??= ConstantsManager.BossDataIndex.GetBossesInOrder()[0];
        BiomeEncounterScriptableObject encounter = BossSelectionMenu.SelectedBoss.mainEncounter;
        // The boss rush index in the seed gives each boss of an all-bosses run its own creatures,
        // and the same ones again on reload.
        SeededNumberGenerator generator = new SeededNumberGenerator($"{RunSeed}-boss-{SaveManager.GetValue("currentBossRushIndex", 0)}");
        // Cleared so LatestEncounterNumber and SelectedRewards fall back to the counter and an
        // empty list.
        SelectedChoice = null;
        Proceed(() => StartBattle(BattleType.Boss, encounter.GenerateCreatures(ConstantsManager.BattleConfig, generator),
            encounter.GenerateBossPhases(ConstantsManager.BattleConfig, generator), encounter));
    }

    // An encounter won leads to its diary event, an event's fight ends that event, a boss won to the next boss
    public void OnFinishBattle()
    {
        if (currentBattle == BattleType.Encounter)
        {
            // An encounter won moves the encounter counter on and queues the chosen option's diary
            // event.
            currentEncounterIndex++;
            currentEvent = SelectedChoice.diaryEvent;
        }
        else
        {
            // An event fight or a boss battle completes the current event; in the tutorial the
            // encounter counter moves on with it.
            currentEventIndex++;
            if (IsTutorial)
            {
                currentEncounterIndex++;
            }
            // After a boss, the additional boss event is queued, seeded by run seed and event
            // index; after an event fight nothing is, so Continue looks for the final boss event
            // or an encounter.
            currentEvent = currentBattle == BattleType.Boss
                ? new DiaryEventInstance(diaryEventTable.additionalBossEvent, $"{RunSeed}-{currentEventIndex}")
                : null;
        }
        // Reset before Continue so the next StartBattle sets it afresh.
        currentBattle = BattleType.None;
        Proceed(Continue);
    }

    /// <summary>
    /// Callers fire and forget; a failing step is logged here rather than escaping an async void
    /// method with no caller to catch it.
    /// </summary>
    private async void Proceed(Func<Task> step)
    {
        try
        {
            await step();
        }
        catch (Exception e)
        {
            Debug.LogError($"Diary progression failed: {e}");
        }
    }

    private async Task StartNewRun()
    {
        // Every seeded draw of the run derives from this seed.
        RunSeed = Guid.NewGuid().ToString();
        currentEncounterIndex = 0;
        currentEventIndex = 0;
        RunManager.IncreaseAndReturnRunNumber();
        // Outside the tutorial, the player picks a starting deck before the first step.
        if (!IsTutorial)
        {
            await RunManager.Instance.ShowStartingDeckSelection();
        }
    }

    private async Task Continue()
    {
        // Outside the tutorial, with nothing queued, this is where the final boss becomes due.
        if (currentEvent == null && !IsTutorial)
        {
            currentEvent = GetFinalBossEvent();
        }
        // Saved before anything plays, so a reload resumes at this same event or choice.
        await SaveManager.SaveToDisk();

        // In the tutorial, the tutorial list at currentEventIndex is used instead of the queued
        // event.
        DiaryEventInstance diaryEvent = IsTutorial ? GetTutorialEvent() : currentEvent;
        if (diaryEvent != null)
        {
            DiaryEventManager.Instance.PlayEvent(diaryEvent);
            return;
        }
        await ChooseEncounter();
    }

    private DiaryEventInstance GetTutorialEvent()
    {
        List<DiaryEventScriptableObject> tutorialEvents = diaryEventTable.tutorialEvents;
        // Null once the index passes the list; with 4 tutorial events, index 4 gives null.
        return currentEventIndex < tutorialEvents.Count
            ? new DiaryEventInstance(tutorialEvents[currentEventIndex], $"{RunSeed}-{currentEventIndex}")
            : null;
    }

    // Once every encounter is won (never in endless mode); the true final boss takes the boss's place the first time it may
    private DiaryEventInstance GetFinalBossEvent()
    {
        // Example: with 10 encounters this gives null while currentEncounterIndex is 0 to 9.
        if (currentEncounterIndex < NumberOfEncounters || GameModeManager.CurrentRules.bossMode == GameRules.BossMode.Endless)
        {
            return null;
        }
        // The replacement records the discovery globally and raises the warning flag for the final
        // boss event.
        if (UnlockablesManager.ShouldReplaceCurrentBossWithTrueFinalBoss())
        {
            BossSelectionMenu.SelectedBoss = ConstantsManager.BattleConfig.trueFinalBoss;
            FinalBossDiaryEvent.ShowTrueFinalBossReplacedWarning = true;
            SaveManager.SetGlobalValue("TrueFinalBossDiscovered", true);
        }
        return new DiaryEventInstance(diaryEventTable.finalBossEvent, $"{RunSeed}-{currentEventIndex}");
    }

    private async Task ChooseEncounter()
    {
        CloseDiary();
        List<EncounterChoice> choices = GenerateEncounterChoices();
        EncounterChoice choice = await EncounterChoiceMenu.Instance.ShowChoices(choices);
        // The decision is kept as the whole list plus the chosen index.
        encounterDecisionsThatWereMade.Add(new SimplifiedEncounterDecision(choices, choices.IndexOf(choice)));
        // Kept for LatestEncounterNumber, SelectedRewards and the save.
        SelectedChoice = choice;
        await StartBattle(BattleType.Encounter, choice.enemies, choice.bossPhases, choice.encounterData);
    }

    private async Task StartBattle(BattleType battleType, List<CreatureInstance> enemies, List<PlayerState.BossPhase> bossPhases, BiomeEncounterScriptableObject encounter)
    {
        // Set before the battle loads so OnFinishBattle can branch on it.
        currentBattle = battleType;
        CloseDiary();
        await RunManager.Instance.LoadBattle(enemies, bossPhases, encounter);
    }

    // A diary event holds the pause menu's diary open; the diary closes when the run moves on to a choice or a battle
    private static void CloseDiary()
    {
        PauseMenuManager pauseMenu = PauseMenuManager.instance;
        // Only a forced pause is lifted; otherwise the pause state is left alone.
        if (pauseMenu != null && pauseMenu.ShouldForcePause)
        {
            pauseMenu.ShouldForcePause = false;
            pauseMenu.SetPause(false);
        }
    }

    // Same seed and encounter, same choices: each a different biome (or endless wave), rewards and diary event
    private List<EncounterChoice> GenerateEncounterChoices()
    {
        BattleConfigScriptableObject config = ConstantsManager.BattleConfig;
        // Run seed plus encounter index: the same encounter always regenerates the same choices,
        // also after a reload.
        SeededNumberGenerator generator = new SeededNumberGenerator($"{RunSeed}-{currentEncounterIndex}");
        bool isEndlessWave = EndlessModeGenerator.GetWaveIndex(currentEncounterIndex) >= 0;
        // A copy, because DrawBiome removes drawn biomes; endless waves use the config's fixed
        // terrain and abomination generator instead.
        List<EncountersScriptableObject.WeightedBiome> biomes = isEndlessWave
            ? null
            : new List<EncountersScriptableObject.WeightedBiome>(encounters.encounters[currentEncounterIndex].weightedBiomes);
        List<DiaryEventScriptableObject> drawnEvents = new List<DiaryEventScriptableObject>();
        List<EncounterChoice> choices = new List<EncounterChoice>();
        for (int i = 0; i < config.numberOfEncounterChoices; i++)
        {
            // In an endless wave the terrain and the enemy source differ; otherwise the drawn
            // biome supplies both.
            BiomeEncounterScriptableObject encounter = isEndlessWave ? config.endlessRealBattleTerrain : DrawBiome(biomes, generator);
            BiomeEncounterScriptableObject enemies = isEndlessWave ? config.endlessAbominationGenerator : encounter;
            // Events already drawn for this encounter are excluded, so the choices show different
            // events; null once none is left.
            DiaryEventScriptableObject diaryEvent = DrawEvent(drawnEvents, generator);
            drawnEvents.Add(diaryEvent);
            // One generator feeds the event, creatures, boss phases and rewards in this order, so
            // reordering these draws changes every seeded run's choices.
            choices.Add(new EncounterChoice(enemies.GenerateCreatures(config, generator), enemies.GenerateBossPhases(config, generator),
                encounter, DrawRewards(generator),
                diaryEvent == null ? null : new DiaryEventInstance(diaryEvent, $"{generator.Seed}-{i}"), currentEncounterIndex));
        }
        return choices;
    }

    private static BiomeEncounterScriptableObject DrawBiome(List<EncountersScriptableObject.WeightedBiome> biomes, SeededNumberGenerator generator)
    {
        // A drawn biome is removed unless it is the last one, which can repeat: two biomes and
        // three choices give one of them, then the other twice.
        EncountersScriptableObject.WeightedBiome biome = biomes.GetRandomWeightedElementWithSeed(generator, b => b.weight);
        if (biomes.Count > 1)
        {
            biomes.Remove(biome);
        }
        return biome.biomeEncounter;
    }

    private DiaryEventScriptableObject DrawEvent(List<DiaryEventScriptableObject> drawnEvents, SeededNumberGenerator generator)
    {
        // The null-conditional turns a draw with no result into a null event.
        return diaryEventTable.eventTableEntries.FindAll(entry => !drawnEvents.Contains(entry.eventScriptableObject))
            .GetRandomWeightedElementWithSeed(generator, GetEventWeight)?.eventScriptableObject;
    }

    private static float GetEventWeight(DiaryEventTableScriptableObject.DiaryEventTableEntry entry)
    {
        try
        {
            // Example: weight 2 with a multiplier of 0.5 gives 1; an event without an effect keeps
            // its weight.
            return entry.weight * (entry.eventScriptableObject.eventEffect?.GetWeightMultiplier() ?? 1f);
        }
        catch (Exception e)
        {
            // A failing multiplier falls back to the plain weight instead of stopping the whole
            // draw.
            Debug.LogError($"Could not weigh diary event {entry.eventScriptableObject.name}: {e}");
            return entry.weight;
        }
    }

    private static List<ItemInstance> DrawRewards(SeededNumberGenerator generator)
    {
        // numberOfRewards draws with replacement; a draw with no item adds nothing, so fewer
        // rewards can come back.
        List<GenericTable<ItemScriptableObject>.EncounterTableEntry> entries = RunManager.Instance.randomRewards.value.entries;
        List<ItemInstance> rewards = new List<ItemInstance>();
        for (int i = 0; i < ConstantsManager.BattleConfig.numberOfRewards; i++)
        {
            ItemScriptableObject item = entries.GetRandomWeightedElementWithSeed(generator, entry => entry.Weight)?.item;
            if (item != null)
            {
                rewards.Add(new ItemInstance(item));
            }
        }
        return rewards;
    }

    private void SaveProgress()
    {
        // These keys must match the ones LoadProgress reads.
        SaveManager.SetValue("RunSeed", RunSeed);
        SaveManager.SetValue("CurrentEncounterIndex", currentEncounterIndex);
        SaveManager.SetValue("CurrentEventIndex", currentEventIndex);
        SaveManager.SetValue("CurrentEvent", currentEvent);
        SaveManager.SetValue("SelectedChoice", SelectedChoice);
        SaveManager.SetValue("EncounterDecisions", encounterDecisionsThatWereMade);
        SaveManager.SetValue("GameMode", GameModeManager.CurrentGameMode);
        SaveManager.SetValue("GameRules", GameModeManager.CurrentRules);
        SaveManager.SetValue("DifficultyIndex", DifficultyConfig.currentDifficultyIndex);
        SaveManager.SetValue("SelectedBoss", BossSelectionMenu.SelectedBoss);
        // The duration is saved only once its stopwatch exists.
        if (RunDurationManager.stopWatch != null)
        {
            SaveManager.SetValue("RunDuration", RunDurationManager.GetRunDuration().Ticks);
        }
    }

    // A run in the save brings back its game mode, rules, difficulty and boss too
    private void LoadProgress()
    {
        // Every run field is replaced from the save, with defaults where a key is absent.
        RunSeed = SaveManager.GetValue<string>("RunSeed", null);
        currentEncounterIndex = SaveManager.GetValue("CurrentEncounterIndex", 0);
        currentEventIndex = SaveManager.GetValue("CurrentEventIndex", 0);
        currentEvent = SaveManager.GetValue<DiaryEventInstance>("CurrentEvent", null);
        SelectedChoice = SaveManager.GetValue<EncounterChoice>("SelectedChoice", null);
        encounterDecisionsThatWereMade = SaveManager.GetValue("EncounterDecisions", new List<SimplifiedEncounterDecision>());
        RunDurationManager.durationOffset = TimeSpan.FromTicks(SaveManager.GetValue("RunDuration", 0L));
        // Without a saved run, game mode, rules, difficulty and boss keep their current values.
        if (RunSeed == null)
        {
            return;
        }
        // The current values serve as defaults, so a missing key changes nothing.
        GameModeManager.CurrentGameMode = SaveManager.GetValue("GameMode", GameModeManager.CurrentGameMode);
        GameModeManager.CurrentRules = SaveManager.GetValue("GameRules", GameModeManager.CurrentRules);
        DifficultyConfig.currentDifficultyIndex = SaveManager.GetValue("DifficultyIndex", DifficultyConfig.currentDifficultyIndex);
        BossSelectionMenu.SelectedBoss = SaveManager.GetValue("SelectedBoss", BossSelectionMenu.SelectedBoss);
    }

    private void OnDisable()
    {
        SaveManager.OnBeforeSave -= SaveProgress;
        SaveManager.OnAfterLoad -= LoadProgress;
    }
}
