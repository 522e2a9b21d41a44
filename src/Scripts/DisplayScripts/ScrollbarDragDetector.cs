using UnityEngine;
using UnityEngine.EventSystems;

// Tells whether the player holds or drags a scrollbar, so that menus don't take that press for another action
public class ScrollbarDragDetector : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler
{
    public bool IsDragging { get; private set; }
    public bool IsPointerHeld { get; private set; }

    public void OnPointerDown(PointerEventData eventData) => IsPointerHeld = true;

    public void OnPointerUp(PointerEventData eventData) => IsPointerHeld = false;

    public void OnBeginDrag(PointerEventData eventData) => IsDragging = true;

    public void OnEndDrag(PointerEventData eventData) => IsDragging = false;

    private void OnDisable()
    {
        IsDragging = false;
        IsPointerHeld = false;
    }
}
