/*
 * An event asset holding a localized title and description, an illustration, its choices, and an
 * effect stored by reference so any AbstractEventEffect subclass can be assigned. A choice's
 * description is optional: an unset or empty one reads as an empty string rather than being looked
 * up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Event", menuName = "ScriptableObjects/Event", order = 1)]
public class EventScriptableObject : ScriptableObject
{
    [SerializeField] private LocalizedString title;
    [SerializeField] private LocalizedString description;
    public Sprite illustration;
    public List<EventChoice> choices = new List<EventChoice>();

    [SerializeReference] public AbstractEventEffect eventEffect;

    public string Title => title.GetLocalizedString();
    public string Description => description.GetLocalizedString();

    [Serializable]
    public class EventChoice
    {
        [SerializeField] private LocalizedString title;
        [SerializeField] private LocalizedString description;

        public string Title => title.GetLocalizedString();
        public string Description => description == null || description.IsEmpty ? "" : description.GetLocalizedString();
    }
}
