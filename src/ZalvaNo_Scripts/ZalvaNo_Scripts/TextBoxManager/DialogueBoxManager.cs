/*
 * Shows one line of dialogue at a time in a box that slides in, animates the text in letter by
 * letter, and slides out again. ShowDialogueBoxWithText waits for any current box to hide, shows
 * the box, types the text and then completes only after the box is hidden again. Hiding happens on
 * player input in Manual skip mode, or through ProcessAutoSkip in the Auto and FastAuto modes,
 * including when the mode switches away from Manual while a line is shown. The flags
 * isTextAnimationPlaying, canHideDialogueBox, isHidingDialogueBox and isProcessingAutoSkip are
 * shared by these paths and are reset only in the hide tween's completion.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class DialogueBoxManager : MonoBehaviour
{
    public static DialogueBoxManager Instance;

    public bool IsDialogueBoxShown { get; private set; } = false;

    [SerializeField]
    private Vector2 dialogueBoxMoveAwayPosition = new Vector2(0, 100f);
    public float showDialogueBoxDuration = 0.5f;
    public float hideDialogueBoxDuration = 0.35f;
    public float bufferDurationBeforeAllowingHide = 0.01f;
    public float textDisplaySpeed = 0.1f;

    [SerializeField] private RectTransform dialogueBox;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private RectTransform nameBox;
    
    [SerializeField] private TextMeshProUGUI nameText;
    
    [SerializeField] private RectTransform nextArrow;
    private BattleManager battleManager;

    private Vector2 dialogueBoxOriginalPosition;

    private bool isTextAnimationPlaying;
    private bool isHidingDialogueBox;
    private bool isProcessingAutoSkip = false;
    private bool canHideDialogueBox;

    private Sequence textAnimationSequence;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        AutoSkipTurnInjector.OnSkipTurnModeChanged += HandleSkipModeChange;
    }

    // Start is called before the first frame update
    private void Start()
    {
        dialogueBoxOriginalPosition = dialogueBox.anchoredPosition;

        dialogueText.text = "";

        nextArrow.DOLocalMoveY(nextArrow.localPosition.y + 10, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        battleManager = FindFirstObjectByType<BattleManager>();
    }

    // Update is called once per frame
    void Update()
    {
        // In Manual mode the first continue press finishes the typing, and a later press hides the
        // box once hiding is allowed.
        if (IsDialogueBoxShown && InputManager.ContinueDialogueAction.WasPerformedThisFrame()
                               && GetCurrentSkipMode() == AutoSkipTurnInjector.SkipTurnMode.Manual)
        {
            if (isTextAnimationPlaying)
            {
                SkipCurrentTextAnimation();
            }
            else if (canHideDialogueBox)
            {
                HideDialogueBox();
            }
        }
    }

    private AutoSkipTurnInjector.SkipTurnMode GetCurrentSkipMode()
    {
        // The skip mode is read from a static field on FullscreenCreatureBarDisplayer, not stored
        // here.
        return FullscreenCreatureBarDisplayer.currentSkipTurnMode;
    }

    public async Task ShowDialogueBoxWithText(string text, bool allowSkip, string? name = null)
    {
        // Wait for current dialogue to disappear if one is present
        await UniTask.WaitUntil(() => !IsDialogueBoxShown);
        // The show tween is not awaited; text typing starts after half the show duration, which is
        // 250 ms with the default 0.5 s.
        ShowDialogueBox();

        nameBox.gameObject.SetActive(!string.IsNullOrEmpty(name));
        if (!string.IsNullOrEmpty(name))
        {
            nameText.text = name;
        }
        
        var skipMode = GetCurrentSkipMode();

        nextArrow.gameObject.SetActive(skipMode == AutoSkipTurnInjector.SkipTurnMode.Manual);

        if (allowSkip)
        {
            // Allow the dialogueBox to be hidden after the animation has loaded
            DOVirtual.DelayedCall(bufferDurationBeforeAllowingHide, () =>
            {
                canHideDialogueBox = true;
            });
        }

        // Wait for dialogueBox animation to start before animating text
        await UniTask.Delay((int)(showDialogueBoxDuration * 1000 * 0.5f));

        var showDialogueTextTask = DisplayDialogueText(text);

        if (skipMode == AutoSkipTurnInjector.SkipTurnMode.FastAuto)
        {
            // Wait for it to be one frame before skipping dialogue animation due to Sequence bug where the skip cause showDialogueBox and hideDialogueBox events to callback at the same time
            await UniTask.Delay(1);
            SkipCurrentTextAnimation();
        }
        else
        {
            await showDialogueTextTask;
        }

        // For lines that cannot be skipped, hiding is only allowed 1 s after the text finishes.
        if (!allowSkip)
        {
            // Add small delay for allowing skip to prevent accidentally skipping dialogue if player just finished performing an attack
            await UniTask.Delay(1000);
            canHideDialogueBox = true;
        }

        await ProcessAutoSkip();
        // Wait for dialogue to auto skip before completing this action
        while (IsDialogueBoxShown)
        {
            await Task.Yield();
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Auto waits for the typing to finish plus 500 ms; FastAuto completes the typing and waits 400
    /// ms. The isProcessingAutoSkip flag is cleared again when the hide tween completes.
    /// </summary>
    private async Task ProcessAutoSkip()
    {
        var skipMode = GetCurrentSkipMode();
        if (isProcessingAutoSkip || skipMode == AutoSkipTurnInjector.SkipTurnMode.Manual)
        {
            return;
        }

        if (skipMode == AutoSkipTurnInjector.SkipTurnMode.Auto)
        {
            await UniTask.WaitUntil(() => !isTextAnimationPlaying);
            await UniTask.Delay(500);
            HideDialogueBox();
        }
        else if (skipMode == AutoSkipTurnInjector.SkipTurnMode.FastAuto)
        {
            if (isTextAnimationPlaying)
            {
                SkipCurrentTextAnimation();
            }

            await UniTask.Delay(400);
            HideDialogueBox();
        }

        isProcessingAutoSkip = true;
    }

    /// <summary>
    /// Only a change away from Manual triggers auto-hide for a line already on screen; the task is
    /// not awaited.
    /// </summary>
    private void HandleSkipModeChange(AutoSkipTurnInjector.SkipTurnMode oldMode)
    {
        if (IsDialogueBoxShown && oldMode == AutoSkipTurnInjector.SkipTurnMode.Manual)
        {
            _ = ProcessAutoSkip();
        }
    }

    /// <summary>
    /// Each visible character i starts at i / textDisplaySpeed seconds. With a value of 50,
    /// character 10 starts at 0.2 s and scales from 0.5 and fades from 0 over 0.15 s. A letter
    /// sound plays on indices divisible by 7 when that character is visible.
    /// </summary>
    private async Task DisplayDialogueText(string text)
    {
        dialogueText.text = text;

        isTextAnimationPlaying = true;

        var animator = new DOTweenTMPAnimator(dialogueText);

        textAnimationSequence = DOTween.Sequence().OnComplete(() => { isTextAnimationPlaying = false; });

        for (int i = 0; i < animator.textInfo.characterCount; ++i)
        {
            if (animator.textInfo.characterInfo[i].isVisible)
            {
                textAnimationSequence.Insert(i / textDisplaySpeed,
                    animator.DOScaleChar(i, 0.5f, 0.15f).From());
                textAnimationSequence.Insert(i / textDisplaySpeed, animator.DOFadeChar(i, 0, 0.15f).From());

                if (i % 7 == 0)
                {
                    textAnimationSequence.InsertCallback(i / textDisplaySpeed,
                        () => { SoundsManager.PlaySound(SoundsManager.SoundsHolder.dialogueBoxLetter); });
                }
            }
        }

        await textAnimationSequence.Play().AsyncWaitForCompletion();
    }

    private void SkipCurrentTextAnimation()
    {
        // Completing jumps every tween to its end and fires the OnComplete that clears
        // isTextAnimationPlaying.
        textAnimationSequence.Complete();
    }

    private Task ShowDialogueBox()
    {
        dialogueBox.gameObject.SetActive(true);
        dialogueText.text = "";
        
        dialogueBox.anchoredPosition = dialogueBoxMoveAwayPosition;
        var tween = dialogueBox.DOAnchorPos(dialogueBoxOriginalPosition, showDialogueBoxDuration)
            .SetEase(Ease.OutBack, 0.85f);
        
        IsDialogueBoxShown = true;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.showDialogueBox);
        
        return tween.Play().AsyncWaitForCompletion();
    }

    private void HideDialogueBox()
    {
        if (isHidingDialogueBox)
        {
            return;
        }

        isHidingDialogueBox = true;
        
        // Kills the show tween so the slide-out does not fight an unfinished slide-in.
        dialogueBox.DOKill();
        dialogueBox.DOAnchorPos(dialogueBoxMoveAwayPosition, hideDialogueBoxDuration)
            .SetEase(Ease.InBack, 0.85f)
            .OnComplete(() =>
            {
                dialogueBox.gameObject.SetActive(false);
                dialogueText.text = "";

                IsDialogueBoxShown = false;

                canHideDialogueBox = false;
                
                isHidingDialogueBox = false;

                isProcessingAutoSkip = false;
                
            });

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.hideDialogueBox);
    }

    private void OnDisable()
    {
        AutoSkipTurnInjector.OnSkipTurnModeChanged -= HandleSkipModeChange;
    }
}
