/*
 * Base for event effects. A shared template is shallow-copied by Clone, and InitializeEventEffect
 * then binds the copy to its event with a fresh EventsAPI before subclasses handle OnSelectOption.
 */
using UnityEngine;


public abstract class AbstractEventEffect
{
    protected EventScriptableObject CurrentEvent => currentEvent;
    EventScriptableObject currentEvent;

    protected EventsAPI EventsAPI => eventsAPI;


    EventsAPI eventsAPI;

    public abstract void OnSelectOption(EventScriptableObject.EventChoice selectedOption, int optionIndex);

    public void InitializeEventEffect(EventScriptableObject currentEvent)
    {

        this.currentEvent = currentEvent;
        this.eventsAPI = new();
    }

    public virtual AbstractEventEffect Clone()
    {
        return (AbstractEventEffect)this.MemberwiseClone();

    }

}
