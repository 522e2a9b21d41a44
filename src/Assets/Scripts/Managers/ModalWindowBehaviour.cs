/*
 * Fills a spawned window with title, body, stamp sprite and one button per option, plays its
 * sounds and pop-in, and returns a task that completes with the chosen option. Button clicks and
 * cancel both go through Choose, which runs once, gives keyboard focus back to the previously
 * selected element and destroys the window's root after the shrink tween.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

// A modal window: gives back the option chosen (cancel chooses the first one), then closes itself
public class ModalWindowBehaviour : MonoBehaviour
{
    public enum StampType
    {
        Information,
        Warning,
        Attention
    }

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private Image stampImage;
    [SerializeField] private List<Sprite> stampSprites = new();
    [SerializeField] private RectTransform windowPanel;
    [SerializeField] private Transform buttonsParent;
    [SerializeField] private BetterButton buttonPrefab;

    /// <summary>
    /// Each window resolves once; isClosing keeps Choose from calling SetResult a second time,
    /// which would throw.
    /// </summary>
    private readonly TaskCompletionSource<LocalizedString> choice = new();
    private LocalizedString[] options;
    private GameObject previousSelection;
    private bool isClosing;

    public Task<LocalizedString> Show(LocalizedString title, LocalizedString content, StampType stampType, LocalizedString[] options)
    {
        this.options = options;
        titleText.text = title.GetLocalizedString();
        contentText.text = content.GetLocalizedString();
        // A stamp with no matching sprite keeps the image's current sprite.
        if ((int)stampType < stampSprites.Count)
        {
            stampImage.sprite = stampSprites[(int)stampType];
        }

        List<BetterButton> buttons = new();
        foreach (LocalizedString option in options)
        {
            BetterButton button = Instantiate(buttonPrefab, buttonsParent);
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<TextMeshProUGUI>().text = option.GetLocalizedString();
            // Each listener captures its own option, so the button returns the option it shows.
            button.onClick.AddListener(() => Choose(option));
            buttons.Add(button);
        }

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.popupWindowAppear);
        windowPanel.DOScale(1f, 0.25f).From(0.8f).SetEase(Ease.OutBack).SetUpdate(true);

        // Remembered so keyboard focus can go back to it when the window closes.
        previousSelection = InputManager.Instance.CurrentSelectedUIElement;
        if (!InputManager.Instance.IsUsingMouse && buttons.Count > 0)
        {
            InputManager.SelectGameObject(buttons[0].gameObject);
        }
        return choice.Task;
    }

    private void Update()
    {
        // options stays null until Show runs, so cancel does nothing before then.
        if (options != null && InputManager.CancelAction.WasPressedThisFrame())
        {
            Choose(options[0]);
        }
    }

    private void Choose(LocalizedString option)
    {
        if (isClosing)
        {
            return;
        }
        isClosing = true;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.popupWindowDisappear);
        if (!InputManager.Instance.IsUsingMouse && previousSelection != null)
        {
            InputManager.SelectGameObject(previousSelection);
        }
        // The root is destroyed, removing the whole prefab instance WindowManager spawned, not
        // just this object.
        windowPanel.DOScale(0f, 0.15f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() => Destroy(transform.root.gameObject));
        choice.SetResult(option);
    }
}
