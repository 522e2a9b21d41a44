/*
 * Flat, serializable record of one run, with its win flag, built by RunTelemetry at save time and
 * written out as JSON. The constructor turns live creatures and items into Simplified snapshots,
 * so later changes to them do not show in the record. It also stamps build, locale and machine
 * details read at the moment of construction. Encounter decisions arrive already simplified and
 * are stored as given.
 */
using System;
using System.Collections.Generic;
using Udar.SceneManager;
using UnityEngine;

[Serializable]
public class RunData
{
    public bool win;
    public List<SimplifiedCreature> finalDeck = new();
    public List<SimplifiedItem> playerItems = new();
    public int runDurationInSeconds;
    public int currentEventIndex;
    public int encounterNumber;
    public bool isFullGame;
    public SimplifiedCreature starterCreature;
    public SimplifiedCreature ratCreature;
    public int difficultyIndex;
    public int numberOfUndosUsed;
    public string selectedBoss;
    public string gameMode;
    public string uniqueRunID;
    public string uniqueDeviceID;
    public string date;
    public string version;
    public string gameLanguage;
    public string userOsLanguage;
    public string cpuModel;
    public string gpuModel;
    public string ramSize;
    public string monitorResolution;
    public List<SimplifiedEncounterDecision> encounterDecisions = new();
    /// <summary>
    /// A null list or creature throws a NullReferenceException, from a foreach or from
    /// SimplifiedCreature, and GenerateRunData catches it and returns null.
    /// </summary>
    public RunData(
        bool win,
        List<CreatureInstance> _finalDeck,
        List<ItemInstance> _playerItems,
        TimeSpan runDuration,
        int currentEventIndex,
        int encounterNumber,
        int difficultyIndex,
        int numberOfUndosUsed,
        List<SimplifiedEncounterDecision> decisions,
        CreatureInstance selectedStarter,
        CreatureInstance selectedRat,
        string selectedBoss,
        string gameMode
    )
    {
        this.win = win;

        foreach (CreatureInstance creature in _finalDeck)
        {
            finalDeck.Add(new SimplifiedCreature(creature));
        }

        foreach (ItemInstance item in _playerItems)
        {
            playerItems.Add(new SimplifiedItem(item));
        }

        this.starterCreature = new SimplifiedCreature(selectedStarter);
        this.ratCreature = new SimplifiedCreature(selectedRat);

        // Stores the caller's list itself and replaces the initializer's empty list, so entries
        // added to it after construction also appear when the record is serialized.
        this.encounterDecisions = decisions;
        // The cast truncates toward zero: 125.9 seconds becomes 125.
        this.runDurationInSeconds = (int)runDuration.TotalSeconds;
        this.currentEventIndex = currentEventIndex;
        // A new GUID is made on each construction, so building a record twice for one run gives
        // two different IDs.
        this.uniqueRunID = Guid.NewGuid().ToString();
        this.uniqueDeviceID = SystemInfo.deviceUniqueIdentifier;
        this.version = Application.version;
        // Local clock time, with no time zone in the string.
        this.date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        this.gameLanguage = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.LocaleName;
        this.userOsLanguage = Application.systemLanguage.ToString();
        this.encounterNumber = encounterNumber;
        this.difficultyIndex = difficultyIndex;
        this.numberOfUndosUsed = numberOfUndosUsed;
        this.isFullGame = !ConstantsManager.DemoConfig.IsDemoVersion;
        this.cpuModel = SystemInfo.processorType;
        this.gpuModel = SystemInfo.graphicsDeviceName;
        this.ramSize = SystemInfo.systemMemorySize.ToString();
        this.monitorResolution = Screen.currentResolution.ToString();
        this.selectedBoss = selectedBoss;
        this.gameMode = gameMode;
    }
}
