/*
 * Scales a target RectTransform up on hover or selection and back down on exit by adding four
 * entries to the assigned EventTrigger in Start. Mouse enter and exit act only while the mouse is
 * the active device, and select and deselect only while it is not. Growing can also raise the
 * parent canvas's sorting order and play a hover sound, and stayGrown keeps the button at full
 * size once grown. ForceGrow and ForceShrink drive the same paths without input.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonGrower : MonoBehaviour
{
    [SerializeField]
    private EventTrigger eventTrigger;

    [SerializeField]
    private RectTransform buttonToGrow;

    public enum HoverSound { None, Whistle, TitleScreenButton }

    /// <summary>
    /// Multiplies the starting scale, so a scale of 1 grows to 1.12.
    /// </summary>
    public float growFactor = 1.12f;

    public bool stayGrown;

    public float growDuration = 0.2f;
    public Ease growEase = Ease.OutBack;

    public float shrinkDuration = 0.2f;
    public Ease shrinkEase = Ease.OutBack;

    public bool overrideSortingOnGrow;
    public int sortingOrderWhenGrown = 5;

    public HoverSound hoverSound = HoverSound.None;

    Tween growTween;
    Vector3 initialScale;
    private Canvas buttonCanvas;

    void Start()
    {
        AddEventTrigger(EventTriggerType.PointerEnter, HoverMouse);
        AddEventTrigger(EventTriggerType.Select, HoverController);

        AddEventTrigger(EventTriggerType.PointerExit, UnhoverMouse);
        AddEventTrigger(EventTriggerType.Deselect, UnhoverController);

        // Captured in Start, so ForceGrow or ForceShrink must not run before Start, since until
        // then initialScale is zero.
        initialScale = buttonToGrow.localScale;
        
        if (overrideSortingOnGrow)
        {
            // GetComponentInParent also finds a Canvas on the target itself.
            buttonCanvas = buttonToGrow.GetComponentInParent<Canvas>();
        }
    }

    public void ForceShrink()
    {
        Shrink();
    }

    public void ForceGrow()
    {
        Grow();
    }

    private void AddEventTrigger(EventTriggerType eventType, UnityEngine.Events.UnityAction<BaseEventData> action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback.AddListener(action);
        // Appends to the existing triggers, so any entries already set on the EventTrigger still
        // fire.
        eventTrigger.triggers.Add(entry);
    }

    void Grow()
    {
        // EventTrigger still invokes callbacks on a disabled component, so this check is what
        // makes disabling stop the growth.
        if (!enabled)
        {
            return;
        }

        // Killing the previous tween keeps a grow and a shrink from running against each other.
        growTween?.Kill();
        growTween = buttonToGrow.DOScale(initialScale * growFactor, growDuration).SetEase(growEase);

        if (overrideSortingOnGrow && buttonCanvas != null)
        {
            buttonCanvas.overrideSorting = true;
            buttonCanvas.sortingOrder = sortingOrderWhenGrown;
        }
        
        PlayHoverSound();
    }

    private void PlayHoverSound()
    {
        if (hoverSound == HoverSound.None)
        {
            return;
        }
        
        switch (hoverSound)
        {
            case HoverSound.Whistle:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.hoverWhistle);
                break;
            
            case HoverSound.TitleScreenButton:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.titleScreenButtonHover);
                break;
        }
    }

    void Shrink()
    {
        if (stayGrown)
        {
            // Also blocks ForceShrink, so a stayGrown button never returns to its starting scale.
            return;
        }

        if (!enabled)
        {
            return;
        }

        growTween?.Kill();
        growTween = buttonToGrow.DOScale(initialScale, shrinkDuration).SetEase(shrinkEase);

        if (overrideSortingOnGrow && buttonCanvas != null)
        {
            // Only the override is turned off; sortingOrder keeps the grown value, which no longer
            // applies without the override.
            buttonCanvas.overrideSorting = false;
        }
    }

    private void HoverMouse(BaseEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        Grow();
    }

    private void HoverController(BaseEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        Grow();
    }

    private void UnhoverMouse(BaseEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        Shrink();
    }

    private void UnhoverController(BaseEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        Shrink();
    }

    private void OnDestroy()
    {
        growTween?.Kill();
    }
}
