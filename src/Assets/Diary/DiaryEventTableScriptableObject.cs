using System;
using System.Collections.Generic;
using UnityEngine;

// The diary events of a run: those drawn for the encounter choices, the tutorial's in order, and the boss fights' own
[CreateAssetMenu(fileName = "DiaryEventTable", menuName = "ScriptableObjects/Diary Event Table", order = 1)]
public class DiaryEventTableScriptableObject : ScriptableObject
{
    [Serializable]
    public class DiaryEventTableEntry
    {
        public DiaryEventScriptableObject eventScriptableObject;
        [Min(0)] public float weight = 1;
    }

    public List<DiaryEventTableEntry> eventTableEntries = new List<DiaryEventTableEntry>();
    public List<DiaryEventScriptableObject> tutorialEvents = new List<DiaryEventScriptableObject>();
    public DiaryEventScriptableObject finalBossEvent;
    // Before each next boss of an all-bosses run
    public DiaryEventScriptableObject additionalBossEvent;
}
