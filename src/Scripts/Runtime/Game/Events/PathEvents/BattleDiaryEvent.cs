/*
 * Shows the diary entry that leads into a numbered battle: a day line, then depth messages picked
 * by encounter number, then a single fight choice. Messages and illustration come from
 * messagesPerDepth, matched on encounterNumber, with the last entry used when nothing matches. The
 * day and depth values mix the encounter number with rolls from seededNumberGenerator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class BattleDiaryEvent : AbstractDiaryEventBehaviour
{
    [FormerlySerializedAs("battle")] public LocalizedString dayCounter;
    public LocalizedString fightChoiceMessage;
    private int encounterNumber;

    public int EncounterNumber
    {
        get => encounterNumber;
        set => encounterNumber = value;
    }

    [System.Serializable]
    public class BattleDiaryMessage
    {
        public int encounterNumber;
        public Sprite illustration;
        public List<LocalizedString> messages = new List<LocalizedString>();
    }

    public List<BattleDiaryMessage> messagesPerDepth = new List<BattleDiaryMessage>();
    public BattleDiaryEvent(int encounterNumber = 0)
    {
        this.encounterNumber = encounterNumber;
    }

    /// <summary>
    /// Returns the first entry whose encounterNumber matches, otherwise the last entry in the list,
    /// and null only when the list is empty.
    /// </summary>
    BattleDiaryMessage GetBattleDiaryEventBasedOnEncounterNumber(int _encounterNumber)
    {
        for (int i = 0; i < messagesPerDepth.Count; i++)
        {
            if (messagesPerDepth[i].encounterNumber == _encounterNumber)
            {
                return messagesPerDepth[i];
            }
        }
        if (messagesPerDepth.Count > 0)
        {
            return messagesPerDepth[^1];
        }
        return null;
    }

    public override Sprite GetEventIllustration()
    {
        // Falls back to the base illustration when no entry exists or its illustration is null.
        return GetBattleDiaryEventBasedOnEncounterNumber(encounterNumber)?.illustration ?? base.GetEventIllustration();
    }
    List<LocalizedString> GetMessagesBasedOnEncounterNumber(int _encounterNumber)
    {
        return GetBattleDiaryEventBasedOnEncounterNumber(_encounterNumber)?.messages ?? new List<LocalizedString>();
    }

    protected override async UniTask PlayEventInternal()
    {
        SetLocalizedStringVariable(dayCounter, "date", GetDay());
        await ShowText(dayCounter);
        var messages = new List<LocalizedString>();
        messages = GetMessagesBasedOnEncounterNumber(encounterNumber);
        for (int i = 0; i < messages.Count; i++)
        {
            // GetDepth is called once per message, so each message gets its own roll.
            SetLocalizedStringVariable(messages[i], "depth", GetDepth().ToString());
            await ShowText(messages[i]);
        }
        var fightChoice = new DiaryChoice(fightChoiceMessage);
        int playerChoice = await RequestPlayerChoice(fightChoice);
        if (playerChoice == 0)
        {
            StartBattle();
            BlockLatestButtonChoices();
        }
        await Task.CompletedTask;
    }

    void StartBattle()
    {
        Debug.Log($"Starting battle {encounterNumber}");
    }

    private int GetDepth()
    {
        // Example: encounter 3 gives 3000 plus GetRandomInt(198, 850), so each encounter's depth
        // sits in its own thousand band.
        return encounterNumber * 1000 + seededNumberGenerator.GetRandomInt(198, 850);
    }

    private string GetDay()
    {
        // The first encounter is always day 1. Later ones use six days per encounter plus a small
        // roll, so encounter 2 gives 12 plus GetRandomInt(0, 4).
        if (encounterNumber == 0)
        {
            return "1";
        }
        return $"{encounterNumber * 6 + seededNumberGenerator.GetRandomInt(0,4)}";
    }
}
