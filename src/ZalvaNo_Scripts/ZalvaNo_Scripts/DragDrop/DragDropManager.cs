/*
 * Lets the player pick up a UI card, keeps it following the cursor or the selected UI element
 * while held, and either hands it to the hovered CardDropper or sends it back when input is
 * released or cancelled. DragCard starts a hold, and Update then polls input each frame.
 * SetHoveredCardDropper and ClearHoveredCardDropper track the drop target. StopHolding ends every
 * hold, either from DropCard/DropCurrentCard or at the end of the return tween in CancelHold.
 * While a card is held it is reparented to a top canvas, and its original parent and local
 * position are kept so it can be restored.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using UnityEngine.UI;

public class DragDropManager: MonoBehaviour
{
    public static DragDropManager? Instance { get; private set; }

    private RectTransform? currentHeldCard;
    public RectTransform? CurrentHeldCard => currentHeldCard;

    /// <summary>
    /// Resolved on each access from the held card's children, so it is null once currentHeldCard is
    /// cleared; StopHolding relies on it before that point.
    /// </summary>
    public CardDragger? CurrentHeldCardDragger => currentHeldCard != null ? currentHeldCard.GetComponentInChildren<CardDragger>() : null;

    public CardAnimator? CurrentHeldCardAnimator => currentHeldCard != null ? currentHeldCard.GetComponentInChildren<CardAnimator>() : null;
    
    public bool IsCardHeld => currentHeldCard != null;

    /// <summary>
    /// Fallback canvases used when topCanvas is missing or inactive; later manager instances add
    /// their own topCanvas here instead of replacing Instance.
    /// </summary>
    public List<Canvas> alternativeTopCanvas = new List<Canvas>();
    [SerializeField] private Canvas? topCanvas;
    public float speed = 5f;
    
    private Vector3 initialLocalPositionAtBeginningOfDrag = Vector3.zero;
    private Transform? initialParent;
    
    private CardDropper? currentHoveredCardDropper;

    public Action<RectTransform>? OnStartHolding;
    public Action<RectTransform>? OnStopHolding;
    public Action<CardDropper>? OnStartHovering;
    public Action<CardDropper>? OnStopHovering;

    /// <summary>
    /// The first enabled manager becomes Instance. A later one hands its topCanvas to that instance
    /// and resets it, which also drops every event subscriber, and it never takes over Instance
    /// itself.
    /// </summary>
    private void OnEnable()
    {
        if (Instance != null && Instance != this)
        {
            Instance.alternativeTopCanvas.Add(topCanvas);
            Instance.ResetState();
            return;
        }
        else
        {
            Instance = this;
        }
    }

    private void Update()
    {
        if (IsCardHeld)
        {
            // Runs before the release check, so the card moves one last step toward the cursor in
            // the frame it is dropped.
            MoveCardToFollowCursor();
            if (WasSubmitReleasedThisFrame())
            {
                // Release card if hovering a valid card dropper. Otherwise, put it back
                if (currentHoveredCardDropper != null && currentHoveredCardDropper.allowDrop)
                {
                    currentHoveredCardDropper.DropCard(currentHeldCard);
                }
                else
                {
                    CancelHold();
                }
            }
            else if (WasCancelPerformedThisFrame())
            {
                CancelHold();
            }
        }
    }

    private bool WasSubmitReleasedThisFrame()
    {
        // Both the press and the release of the left mouse button count, so a click-to-pick,
        // click-to-drop style also ends a hold.
        return InputManager.SubmitAction.WasPerformedThisFrame()
               // Make sure the card can be left clicked new-style (enter) or old-style (left click) 
               || Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse0);
    }

    private bool WasCancelPerformedThisFrame()
    {
        return InputManager.CancelAction.WasPressedThisFrame()
               // Make sure the card can be canceled new-style (esc) or old-style (right click)
               || InputManager.FindAction("UI/RightClick").WasPressedThisFrame();
    }

    /// <summary>
    /// Eases the card toward its target by a fraction of the remaining distance each frame: with
    /// speed 5 and a 0.016 s frame, t = 0.08, so it covers 8% of the gap; without a mouse the
    /// factor is halved to 0.04. The card stays in place while any window is open.
    /// </summary>
    private void MoveCardToFollowCursor()
    {
        if (WindowManager.IsWindowOpen)
        {
            return;
        }
        
        Vector3 targetPosition;
        float speedMultiplier;
        
        // Follow mouse and is being used
        if (InputManager.Instance.IsUsingMouse)
        {
            Vector2 CursorPosition = InputManager.Instance.MousePosition;
            // Projects the screen point onto the plane of the card's own rect through the main
            // camera, giving a world position on that plane.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(currentHeldCard, CursorPosition, Camera.main, out targetPosition);
        }
        // Follow already selected UI element
        else if (InputManager.Instance.CurrentSelectedUIElement != null)
        {
            targetPosition = InputManager.Instance.CurrentSelectedUIElement.transform.position;
        }
        else
        {
            // With no mouse and nothing selected, the raw mouse screen coordinates are used as a
            // world position.
            targetPosition = InputManager.Instance.MousePosition;
        }

        // We don't want to change z value. Reset to what it was before
        targetPosition.z = currentHeldCard.position.z;

        speedMultiplier = InputManager.Instance.IsUsingMouse ? speed : (speed * 0.5f);

        currentHeldCard.position =
            Vector3.Lerp(currentHeldCard.position, targetPosition, speedMultiplier * Time.deltaTime);
    }

    public void DragCard(RectTransform card)
    {
        if (currentHeldCard != null)
        {
            return;
        }
        StartHolding(card);
    }

    /// <summary>
    /// Replaces any previous dropper without firing OnStopHovering for it.
    /// </summary>
    public void SetHoveredCardDropper(CardDropper dropper)
    {
        currentHoveredCardDropper = dropper;
        OnStartHovering?.Invoke(dropper);
    }

    /// <summary>
    /// Only clears when the caller is the current target, so a dropper the pointer left late cannot
    /// clear a newer one. Passing null while nothing is hovered still matches, and OnStopHovering
    /// is invoked with null.
    /// </summary>
    public void ClearHoveredCardDropper(CardDropper dropper)
    {
        if (currentHoveredCardDropper == dropper)
        {
            currentHoveredCardDropper = null;
            OnStopHovering?.Invoke(dropper);
        }
    }

    /// <summary>
    /// Ignored unless the given card is the one being held.
    /// </summary>
    public void DropCard(RectTransform card)
    {
        if (currentHeldCard == null || currentHeldCard != card) return;
            DropCurrentCard();
    }

    public void DropCurrentCard()
    {
        if (currentHeldCard == null) return;
        RestoreHeldCardParentCanvas();
        ClearHoveredCardDropper(currentHoveredCardDropper);
        StopHolding();
        
    }
    
    public CreatureInstance? GetHeldCreature()
    {
        if (currentHeldCard == null) return null;
        var creatureDisplayer = currentHeldCard.GetComponentInChildren<CreatureCardDisplayer>();
        if (creatureDisplayer == null) return null;
        return creatureDisplayer.DisplayedCreature;
    }
    
    /// <summary>
    /// Destroyed canvases compare equal to null in Unity and are pruned before the first remaining
    /// one is taken. Returns null when none is left.
    /// </summary>
    private Canvas? GetTopCanvas()
    {
        // Get default topCanvas
        Canvas? foundTopCanvas = topCanvas;

        // If default top canvas is null, get an alternative canvas
        if (foundTopCanvas == null || !foundTopCanvas.gameObject.activeInHierarchy)
        {
            alternativeTopCanvas.RemoveAll((Canvas c) => c == null);
            foundTopCanvas = alternativeTopCanvas.Count > 0 ? alternativeTopCanvas[0] : null;
        }

        return foundTopCanvas;
    }

    /// <summary>
    /// The held card is only assigned after the next frame, so the Update in the pickup frame does
    /// not yet see a held card and cannot treat the same click as a release.
    /// </summary>
    private async void StartHolding(RectTransform card)
    {
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.cardPicked);

        await UniTask.NextFrame();

        currentHeldCard = card;

        // Make card not block raycasts so dropper can be accessed
        currentHeldCard.GetComponent<CanvasGroup>().blocksRaycasts = false;

        SetButtonNavigationMode(CurrentHeldCardDragger.Button, Navigation.Mode.None);

        CurrentHeldCardAnimator.Zoom();

        // The parent and local position are recorded before reparenting, because CancelHold and
        // RestoreHeldCardParentCanvas need them to undo the move.
        initialLocalPositionAtBeginningOfDrag = currentHeldCard.localPosition;
        
        if(currentHeldCard.transform.parent != null) {
            initialParent = currentHeldCard.parent;
        }
        else {
            initialParent = null;
        }

        var foundTopCanvas = GetTopCanvas();
        currentHeldCard.SetParent(foundTopCanvas.transform);
        // SetParent keeps the world transform by default, which changes localScale under the new
        // canvas, so scale is forced back to one.
        currentHeldCard.localScale = Vector3.one;

        OnStartHolding?.Invoke(currentHeldCard);
    }

    /// <summary>
    /// Undoes StartHolding in reverse. currentHeldCard is cleared last because the dragger and
    /// animator getters look up components through it.
    /// </summary>
    private void StopHolding()
    {
        RestoreHeldCardParentCanvas();

        // Put back component in correct layer
        currentHeldCard.GetComponent<CanvasGroup>().blocksRaycasts = true;
        
        SetButtonNavigationMode(CurrentHeldCardDragger.Button, Navigation.Mode.Automatic);

        OnStopHolding?.Invoke(currentHeldCard);
        CurrentHeldCardDragger?.OnStopHolding();
        CurrentHeldCardAnimator.Dezoom();
        
        currentHeldCard = null;
    }

    /// <summary>
    /// Navigation is a struct, so it is copied, changed and assigned back for the change to take
    /// effect.
    /// </summary>
    private void SetButtonNavigationMode(Button button, Navigation.Mode navigationMode)
    {
        var navigation = button.navigation;
        navigation.mode = navigationMode;
        button.navigation = navigation;
    }

    private void RestoreHeldCardParentCanvas()
    {
        if(initialParent != null) {
            currentHeldCard.SetParent(initialParent.transform);
            currentHeldCard.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// The card stays held during the return tween at 4000 units per second, and StopHolding runs
    /// only when that tween completes. The parent is restored first so the initial local position
    /// is measured in the original parent's space.
    /// </summary>
    public void CancelHold()
    {
        if (!IsCardHeld)
        {
            return;
        }
        
        RestoreHeldCardParentCanvas();

        ClearHoveredCardDropper(currentHoveredCardDropper);

        currentHeldCard.DOLocalMove(initialLocalPositionAtBeginningOfDrag, 4000)
            .SetSpeedBased().SetId("Return").SetEase(Ease.Linear)
            .OnComplete(StopHolding);
    }

    /// <summary>
    /// Clears references and all event subscribers only; the card's parent, raycast blocking and
    /// zoom are left as they are.
    /// </summary>
    public void ResetState()
    {
        currentHeldCard = null;
        currentHoveredCardDropper = null;
        OnStartHolding = null;
        OnStopHolding = null;
        OnStartHovering = null;
        OnStopHovering = null;
    }
}
