/*
 * Tracks whether a card's button counts as selected, and raises callbacks when that changes, when
 * the card is right-clicked, and when a drag starts on it or something is dropped on it. Update
 * decides each frame which of three paths applies. ForceSelect selects the card outright. Without
 * a mouse, the card is selected while the current UI selection is this object or lies under
 * cardAbilitiesParent. With a mouse, it is selected while the pointer is over it and timeScale is
 * above 0.1. CanSelectCard gates selection and the drag and drop callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSelectedHandler : MonoBehaviour, IPointerClickHandler, IDropHandler, IBeginDragHandler
{
    public UnityAction onCardSelected;
    public UnityAction onCardUnselected;
    public UnityAction onCardOtherStartDrag;
    public UnityAction onCardOtherDrop;
    public UnityAction onCardRightClick;
    private bool isSelected = false;
    [SerializeField]
    Transform cardAbilitiesParent;

    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
    }

    /// <summary>
    /// When true, Update keeps the card selected and never unselects it, whatever the input.
    /// </summary>
    public bool ForceSelect { get; set; } = false;

    private Button button;

    private void Start()
    {
        button = GetComponent<Button>();
    }

    private void Update()
    {
        if (ForceSelect)
        {
            CardSelected();
        }
        else if (!InputManager.Instance.IsUsingMouse)
        {
            if (InputManager.Instance.CurrentSelectedUIElement != null && IsSelectedGameobjectPartOfCard(InputManager.Instance.CurrentSelectedUIElement))
            {
                CardSelected();
            }
            else
            {
                CardUnselected();
            }
        }
        else
        {
            // The timeScale check treats a paused or nearly stopped game as having no hover, so
            // the card unselects.
            if (IsMouseOnCard() && Time.timeScale > 0.1f)
            {
                CardSelected();
            }
            else
            {
                CardUnselected();
            }
        }

        // A right-click through the menu action counts only while the card is selected and the
        // mouse is in use. OnPointerClick can also raise onCardRightClick on a right-button click.
        if (IsSelected)
        {
            if (InputManager.Instance.IsUsingMouse)
            {
                if(InputManager.RightClickMenuAction.WasPerformedThisFrame())
                {
                    onCardRightClick?.Invoke();
                }
            }
        }
    }

    private bool IsSelectedGameobjectPartOfCard(GameObject selectedElement)
    {
        if (InputManager.Instance.CurrentSelectedUIElement == gameObject)
        {
            return true;
        }
        // A selection anywhere under cardAbilitiesParent also counts as part of this card.
        if (IsDescendant(InputManager.Instance.CurrentSelectedUIElement.transform, cardAbilitiesParent))
        {
            return true;
        }
        return false;
    }

    private bool IsMouseOnCard()
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            return false;
        }
        if (InputManager.IsUiElementsUnderMouse(gameObject))
        {
            return true;
        }
        // Also checks the object above this card's Canvas, so hovering over the wider card counts.
        // This requires a parent Canvas whose transform has a parent.
        if (InputManager.IsUiElementsUnderMouse(GetComponentInParent<Canvas>().transform.parent.gameObject))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks up the parent chain. It returns true when parentTransform is the child itself or any
    /// of its ancestors, and false on reaching the root.
    /// </summary>
    private bool IsDescendant(Transform childTransform, Transform parentTransform)
    {
        if (childTransform == parentTransform)
        {
            return true;
        }
        else if (childTransform.parent == null)
        {
            return false;
        }
        else
        {
            return IsDescendant(childTransform.parent, parentTransform);
        }
    }

    private void CardSelected()
    {
        // Skips when the card is already selected, so onCardSelected fires once per selection
        // rather than every frame.
        if (!CanSelectCard() || isSelected)
        {
            return;
        }
        onCardSelected?.Invoke();
        isSelected = true;
    }

    private void CardUnselected()
    {
        if (!isSelected)
        {
            return;
        }
        onCardUnselected?.Invoke();
        isSelected = false;
    }

    private bool CanSelectCard()
    {
        bool IsCardShownInRightClickMenu()
        {
            return RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen && RightClickPanel.Instance.DisplayedCreature.ButtonSelectedHandler == this;
        }
        // Fetches the Button lazily, because this may run before Start has cached it.
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        if (ForceSelect)
        {
            return true;
        }
        // A button whose navigation mode is None cannot be selected, unless its card is the
        // creature shown in an open right-click panel.
        if (button.navigation.mode == Navigation.Mode.None && !IsCardShownInRightClickMenu())
        {
            return false;
        }
        return true;
    }

    public void ApplySelectedEffects()
    {
        CardSelected();
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Drop and begin-drag callbacks fire only with mouse input and only when the card can be
        // selected.
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }
        if (!CanSelectCard())
        {
            return;
        }
        onCardOtherDrop?.Invoke();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }
        if (!CanSelectCard())
        {
            return;
        }
        onCardOtherStartDrag?.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            onCardRightClick?.Invoke();
        }
    }
}
