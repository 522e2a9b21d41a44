/*
 * Animates a button's highlight image alpha and text color on hover and selection, routing mouse
 * events and controller selection events separately so only the active input device changes the
 * look. Initialize caches the Image and child text, sets the resting alpha, hooks clicks to a
 * flash and sizes the image to the text one frame later. SetState layers Chosen, Discarded and
 * Disabled looks on top, which change hover colors, the resting alpha and whether the BetterButton
 * can be pressed. fadeTween and colorTween hold the latest tweens so each new one kills the one
 * before.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAppearanceManager : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
{
    public enum State { Normal, Chosen, Discarded, Disabled }
    public enum MouseOverSound { None, PopupButtonMouseover, NotebookMouseover }

    /// <summary>
    /// Added to the text's rendered size to get the highlight image size.
    /// </summary>
    public RectOffset padding;
    public bool controlTextWidth;

    private Image hoverSelectionImage;
    private TMPro.TextMeshProUGUI buttonText;
    public Color textHoverColor = Color.white;
    public Color chosenTextColor = Color.green;
    private Color initialTextColor;

    private BetterButton button;

    float fadeDuration = 0.2f;
    private Tween fadeTween;
    private Tween colorTween;
    
    /// <summary>
    /// Resting highlight alpha for Normal buttons; Chosen buttons rest at 0.5 instead.
    /// </summary>
    public float unselectedAlpha;

    protected bool isHovered;
    /// <summary>
    /// Guards against registering the click listener twice, since Initialize is reached from Start,
    /// SetState and ButtonSelected.
    /// </summary>
    private bool initialized;

    private State currentState = State.Normal;
    public State CurrentState => currentState;

    public MouseOverSound mouseOverSound = MouseOverSound.NotebookMouseover;

    protected virtual void Start()
    {
        Initialize();
    }

    private void OnEnable()
    {
        // On the first enable OnEnable runs before Start, so this waits until Initialize has
        // cached the references; later enables reset the look whatever the current state.
        if (!initialized)
        {
            return;
        }

        hoverSelectionImage.DOKill();
        buttonText.DOKill();
        
        hoverSelectionImage.color = new Color(1f, 1f, 1f, unselectedAlpha);
        buttonText.color = initialTextColor;
    }

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        hoverSelectionImage = GetComponent<Image>();
        buttonText = GetComponentInChildren<TMPro.TextMeshProUGUI>();
        hoverSelectionImage.color = new Color(1f, 1f, 1f, unselectedAlpha);
        initialTextColor = buttonText.color;

        // Subclasses returning false get no BetterButton lookup and no click flash.
        if (IsButtonPressable())
        {
            button = GetComponent<BetterButton>();
            button.onClick.AddListener(ButtonPressed);
        }

        RefreshLayout();

        initialized = true;
    }

    public bool dontRefreshLayout;

    public async virtual void RefreshLayout()
    {
        if (dontRefreshLayout)
        {
            return;
        }
        
        // Waits one frame so the text's rendered size reflects its current content; for example
        // text rendered at 120 by 30 with padding 10 on each side and 5 top and bottom gives 140
        // by 40.
        await Cysharp.Threading.Tasks.UniTask.DelayFrame(1);

        // Lazy lookups let RefreshLayout work when called from outside before Initialize has run.
        if (buttonText == null)
        {
            buttonText = GetComponentInChildren<TMPro.TextMeshProUGUI>();
        }

        Vector2 renderedValues = buttonText.GetRenderedValues(true);
        renderedValues.x += padding.left + padding.right;
        renderedValues.y += padding.top + padding.bottom;

        if (hoverSelectionImage == null)
        {
            hoverSelectionImage = GetComponent<Image>();
        }

        hoverSelectionImage.rectTransform.sizeDelta = renderedValues;
        
        if (controlTextWidth)
        {
            buttonText.rectTransform.sizeDelta = renderedValues;
        }
    }

    protected virtual bool IsButtonPressable()
    {
        return true;
    }

    private void ButtonPressed()
    {
        fadeTween?.Kill();
        // Flashes the highlight from 0.25 to full alpha over 0.25 s on unscaled time.
        fadeTween = hoverSelectionImage.DOFade(1f, 0.25f).From(0.25f).SetUpdate(true);
    }

    void ButtonSelected()
    {
        if (!initialized)
        {
            // Start is virtual, so a subclass's Start runs here too.
            Start();
        }

        isHovered = true;
        float alpha = 1f;
        fadeTween?.Kill();
        fadeTween = hoverSelectionImage.DOFade(alpha, fadeDuration).SetUpdate(true);

        // The image always fades to full alpha; the text goes to textHoverColor when Normal,
        // chosenTextColor when Chosen, gray when Discarded and black when Disabled.
        Color colorToUse = textHoverColor;

        if (currentState == State.Chosen)
        {
            colorToUse = chosenTextColor;
        }

        if (currentState == State.Discarded)
        {
            colorToUse = Color.gray;
        }

        if (currentState == State.Disabled)
        {
            colorToUse = Color.black;
        }

        colorTween?.Kill();
        colorTween = buttonText.DOColor(colorToUse, fadeDuration).SetUpdate(true);

        PlayHoverSound();
    }

    private void PlayHoverSound()
    {
        switch (mouseOverSound)
        {
            case MouseOverSound.PopupButtonMouseover:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.popupButtonMouseover);
                break;
                
            case MouseOverSound.NotebookMouseover:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.notebookMouseover);
                break;
        }
    }

    void ButtonUnselected()
    {
        isHovered = false;
        float alpha = unselectedAlpha;

        // Chosen buttons keep half alpha, and only Normal buttons get their text color back, so
        // other states keep their state color.
        if (currentState == State.Chosen)
        {
            alpha = 0.5f;
        }
        
        fadeTween?.Kill();
        fadeTween = hoverSelectionImage.DOFade(alpha, fadeDuration).SetUpdate(true);

        if (currentState == State.Normal)
        {
            colorTween?.Kill();
            colorTween = buttonText.DOColor(initialTextColor, fadeDuration).SetUpdate(true);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Mouse events are ignored unless the mouse is the active device, and the selection
        // handlers do the reverse, so a resting pointer and a controller selection do not both
        // highlight.
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        ButtonSelected();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        ButtonSelected();
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        if (!InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        ButtonUnselected();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (InputManager.Instance.IsUsingMouse)
        {
            return;
        }

        ButtonUnselected();
    }

    public void SetState(State state)
    {
        Initialize();

        if (state == State.Normal)
        {
            // Any state other than Normal blocks pressing while the button can still be selected.
            button.disablePress = false;
        }
        else
        {
            //manual selecting that button should not be able to be pressed
            button.disablePress = true;
        }
        
        if (state == State.Chosen)
        {
            buttonText.color = chosenTextColor;
            hoverSelectionImage.DOFade(0.5f, fadeDuration).SetUpdate(true);
        }

        if (state == State.Discarded)
        {
            // Only Discarded gets strikethrough; every other state resets the font style to
            // Normal, overwriting any other style set on the text.
            buttonText.fontStyle = TMPro.FontStyles.Strikethrough;
            buttonText.DOColor(Color.gray, fadeDuration).SetUpdate(true);
        }
        else
        {
            buttonText.fontStyle = TMPro.FontStyles.Normal;
        }

        currentState = state;
    }

    private void OnDisable()
    {
        try
        {
            // Only Normal buttons are cleared, to alpha 0 rather than unselectedAlpha, and any
            // exception here, such as references Initialize never cached, is swallowed.
            if (currentState == State.Normal)
            {
                hoverSelectionImage.color = new Color(1f, 1f, 1f, 0f);
                buttonText.color = initialTextColor;
            }
        }
        catch
        {
        }
    }

    private void OnDestroy()
    {
        fadeTween?.Kill();
        colorTween?.Kill();
    }
}
