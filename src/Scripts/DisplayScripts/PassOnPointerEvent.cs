using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Passes the clicks and scrolls this element receives on to its parents, or the scrolls to a given scroll rect
public class PassOnPointerEvent : MonoBehaviour, IPointerClickHandler, IScrollHandler
{
    public bool passDownClickEvent;
    public bool passDownScrollEvent;
    public ScrollRect parentScrollRectOverride;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (passDownClickEvent && transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (!passDownScrollEvent)
        {
            return;
        }
        if (parentScrollRectOverride != null)
        {
            parentScrollRectOverride.OnScroll(eventData);
        }
        else if (transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.scrollHandler);
        }
    }
}
