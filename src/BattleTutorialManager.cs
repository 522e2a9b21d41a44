/*
 * Shows modal tutorial prompts in battle: a message in one of four text slots, optional UI
 * elements raised above a dimming overlay, and a wait until ConfirmPrompt completes the pending
 * TaskCompletionSource. ShowTutorialMessage saves each highlighted element's parent, local
 * position and scale, moves them under highlightedParent, and fades the canvases in. It then
 * awaits confirmation, restores the elements and fades out. Awake must run before any prompt so
 * that Instance and mainCanvasGroup are set.
 */
#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleTutorialManager : MonoBehaviour
{
    public enum TextPosition { Left, Top, Right, Bottom }
    
    /// <summary>
    /// Awake assigns this, so the instance that woke most recently wins.
    /// </summary>
    public static BattleTutorialManager? Instance { get; set; }
    
    [SerializeField] private Canvas tutoCanvas = default!;
    [SerializeField] private TextMeshProUGUI leftText = default!;
    [SerializeField] private TextMeshProUGUI rightText = default!;
    [SerializeField] private TextMeshProUGUI topText = default!;
    [SerializeField] private TextMeshProUGUI bottomText = default!;
    
    [SerializeField] private Transform highlightedParent = default!;
    
    private CanvasGroup mainCanvasGroup = default!;
    [SerializeField] private CanvasGroup overlayCanvasGroup = default!;
    [SerializeField] private Button okButton = default!;
    
    /// <summary>
    /// Holds the pending confirmation for the current prompt; each new message replaces it.
    /// </summary>
    private TaskCompletionSource<bool>? continueToNext;

    public bool IsTutorialActive => tutoCanvas.gameObject.activeSelf;

    private void Awake()
    {
        Instance = this;
        mainCanvasGroup = tutoCanvas.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Returns early when no prompt has been shown or the current one is already confirmed, so
    /// repeated presses don't call SetResult twice.
    /// </summary>
    public void ConfirmPrompt()
    {
        if (continueToNext == null)
        {
            return;
        }
        if (continueToNext.Task.Status == TaskStatus.RanToCompletion)
        {
            return;
        }
        continueToNext.SetResult(true);
    }

    public async Task ShowTutorialMessage(string message, TextPosition textPosition, params RectTransform[] highlightedElements)
    {
        // The snapshot is taken before reparenting because SetParent with worldPositionStays true
        // changes localPosition and localScale, so both are written back after the parent is
        // restored.
        Dictionary<RectTransform, (Transform, Vector3, Vector3)> originalParents = new Dictionary<RectTransform, (Transform, Vector3, Vector3)>();
        if (highlightedElements.Length > 0)
        {
            foreach (var element in highlightedElements)
            {
                originalParents[element] = (element.parent, element.localPosition, element.localScale);
            }
        }

        DragDropManager.Instance!.CancelHold();
        
        continueToNext = new TaskCompletionSource<bool>();
        tutoCanvas.gameObject.SetActive(true);
        overlayCanvasGroup.gameObject.SetActive(true);

        GetTextByPosition(textPosition).text = message;
        EnableText(textPosition);
        if (highlightedElements.Length > 0)
        {
            foreach (var element in highlightedElements)
            {
                element.SetParent(highlightedParent, true);    
            }
        }
        
        // Without a mouse, the OK button gets selection focus so the prompt can be confirmed with
        // other input.
        if (!InputManager.Instance!.IsUsingMouse)
        {
            InputManager.SelectGameObject(okButton.gameObject);
        }
        
        // Kills running tweens so that a fade-out left from the previous prompt can't complete and
        // deactivate the canvas while this prompt is showing.
        mainCanvasGroup.DOKill();
        overlayCanvasGroup.DOKill();
        
        // SetUpdate(true) runs the fades on unscaled time, so they play even when the time scale
        // is zero.
        overlayCanvasGroup.DOFade(1f, 0.35f).SetEase(Ease.InOutSine).SetUpdate(true);
        await mainCanvasGroup.DOFade(1f, 0.35f).SetEase(Ease.InOutSine).SetUpdate(true).AsyncWaitForCompletion();

        // Execution stays here until ConfirmPrompt sets the result.
        await continueToNext.Task;
        
        if (highlightedElements.Length > 0)
        {
            foreach (var element in highlightedElements)
            {
                element.SetParent(originalParents[element].Item1, true);
                element.localPosition = originalParents[element].Item2;
                element.localScale = originalParents[element].Item3;
            }    
        }
        
        // The fade-out is not awaited, so the method returns at once, and the canvas and overlay
        // are deactivated only when their tweens complete.
        mainCanvasGroup.DOFade(0, 0.25f).SetEase(Ease.InOutSine).SetUpdate(true).OnComplete(() => tutoCanvas.gameObject.SetActive(false));
        overlayCanvasGroup.DOFade(0, 0.25f).SetUpdate(true).OnComplete(() => overlayCanvasGroup.gameObject.SetActive(false));
    }

    private TextMeshProUGUI GetTextByPosition(TextPosition position)
    {
        switch (position)
        {
            case TextPosition.Left: return leftText;
            case TextPosition.Top: return topText;
            case TextPosition.Right: return rightText;
            case TextPosition.Bottom: return bottomText;
        }

        return null!;
    }

    private void EnableText(TextPosition position)
    {
        // All four slots are hidden first so only the chosen one shows, and that one then fades in
        // from fully transparent.
        leftText.gameObject.SetActive(false);
        topText.gameObject.SetActive(false);
        rightText.gameObject.SetActive(false);
        bottomText.gameObject.SetActive(false);

        TextMeshProUGUI text = GetTextByPosition(position);
        text.gameObject.SetActive(true);
        
        text.DOKill();
        text.DOFade(1f, 0.25f).From(0).SetUpdate(true);
    }
}
