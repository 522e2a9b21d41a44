/*
 * Keeps only the event data asset's name for a diary event instance.
 */
using System;
using UnityEngine;

[Serializable]
public class SimplifiedEvent
{
    public string eventName;

    public SimplifiedEvent(DiaryEventInstance eventInstance)
    {
        eventName = eventInstance.EventData.name;
    }
}
