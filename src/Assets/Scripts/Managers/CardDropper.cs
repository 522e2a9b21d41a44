/*
 * Registers this object with DragDropManager as the hovered drop target while a held card is over
 * it, and runs the drop action when asked. With a mouse, pointer enter and exit drive hovering;
 * with other input, UI select and deselect drive it. DropCard does nothing when allowDrop is
 * false. Otherwise it invokes onCardDropped, or only logs when no callback is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A monobehaviour which detects when the local player is hovering with a held card
/// </summary>
public class CardDropper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public System.Action onCardDropped;
    public bool allowDrop = true;

    private void OnHover()
    {
        // Hovering without a held card is ignored, so nothing is registered outside a drag.
        if (!DragDropManager.Instance.IsCardHeld)
        {
            return;
        }
        DragDropManager.Instance.SetHoveredCardDropper(this);
    }

    private void OnStopHover()
    {
        if (!DragDropManager.Instance.IsCardHeld)
        {
            return;
        }

        DragDropManager.Instance.ClearHoveredCardDropper(this);
    }

    public void DropCard(RectTransform heldCard)
    {
        if (!allowDrop)
        {
            return;
        }

        if (onCardDropped != null)
        {
            onCardDropped();
            return;
        }
        Debug.Log("Dropping card on " + gameObject.name);
    }

    #region BaseEvents

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            OnHover();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            OnStopHover();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            OnHover();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            OnStopHover();
        }
    }

    #endregion
}
