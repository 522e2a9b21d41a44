/*
 * Moves a shared arrow marker beside whichever listed menu button the pointer enters or the
 * selection lands on. Start adds EventTrigger entries to each button, so every button needs an
 * EventTrigger component. Enter and select events move the arrow and fade it in; exit and deselect
 * events may fade it out. The arrow's child image bobs sideways forever and starts fully
 * transparent. Hiding only happens with mouse input, and only if no other button has been targeted
 * during a short grace delay.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectorArrow : MonoBehaviour
{
    [SerializeField] private List<Button> buttons = new List<Button>();
    [SerializeField] private float spaceBetweenArrowAndButton = 10.0f;
    

    private RectTransform rectTransform;
    /// <summary>
    /// First child of this object; only this child bobs, while the object itself is what moves
    /// between buttons.
    /// </summary>
    private RectTransform arrowDisplay;
    private Image arrowImage;
    /// <summary>
    /// Starts true to match the zero-alpha colour set at the end of Start.
    /// </summary>
    private bool isHidden = true;
    private Button currentTargetedButton;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        foreach (var button in buttons)
        {
            var eventTrigger = button.GetComponent<EventTrigger>();
            AddEventTrigger(eventTrigger, EventTriggerType.PointerEnter, (BaseEventData) => MoveToButton(button));
            AddEventTrigger(eventTrigger, EventTriggerType.Select, (BaseEventData) => MoveToButton(button));
            AddEventTrigger(eventTrigger, EventTriggerType.Deselect, (BaseEventData) => OnStopHoveringButton(button));
            AddEventTrigger(eventTrigger, EventTriggerType.PointerExit, (BaseEventData) => OnStopHoveringButton(button));
        }

        arrowDisplay = transform.GetChild(0).GetComponent<RectTransform>();
        arrowImage = arrowDisplay.GetComponent<Image>();
        InitializeArrowIdleAnimation();
        // Hidden at start; the first MoveToButton fades it in.
        arrowImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    private void InitializeArrowIdleAnimation()
    {
        // Yoyo loop with -1 repeats forever: 10 units right over 0.6 s, then back.
        arrowDisplay.DOAnchorPosX(arrowDisplay.anchoredPosition.x + 10.0f, 0.6f).SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine);
    }

    private void FadeInIfHidden()
    {
        if (!isHidden) return;
        // Stops a fade still running, so the new fade is not overridden by the old one.
        arrowImage.DOKill();
        arrowImage.DOFade(1.0f, 0.5f);
        isHidden = false;
    }

    private void FadeOutIfShown()
    {
        if (isHidden) return;
        arrowImage.DOKill();
        arrowImage.DOFade(0.0f, 0.1f);
        isHidden = true;
    }

    private void AddEventTrigger(EventTrigger eventTrigger, EventTriggerType eventType, UnityAction<BaseEventData> action)
    {
        var entry = new EventTrigger.Entry { eventID = eventType };
        entry.callback.AddListener(action);
        eventTrigger.triggers.Add(entry);
    }

    private async void OnStopHoveringButton(Button button)
    {
        if (!InputManager.Instance.IsUsingMouse) return;
        // Only the button that is currently targeted may hide the arrow; leaving some other button
        // does nothing.
        if (currentTargetedButton == button)
        {
            currentTargetedButton = null;
            // During this wait an enter or select on a neighbouring button sets
            // currentTargetedButton again, which cancels the hide.
            await UniTask.Delay(100);
            if(currentTargetedButton == null)
                FadeOutIfShown();
        }
    }

    private void MoveToButton(Button destination)
    {
        FadeInIfHidden();
        RectTransform destinationRectTransform = destination.GetComponent<RectTransform>();
        Vector3 position = destinationRectTransform.anchoredPosition;
        // Offsets left by half the button width plus the gap, e.g. x 200, width 100, gap 10 gives
        // 140 (the left edge when the pivot is centred).
        position.x = position.x - destinationRectTransform.rect.width / 2.0f;
        position.x -= spaceBetweenArrowAndButton;
        rectTransform.DOAnchorPos(position, 0.2f);
        currentTargetedButton = destination;
    }
}
