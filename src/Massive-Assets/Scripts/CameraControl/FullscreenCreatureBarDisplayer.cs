/*
 * Plays a full-screen attack banner in which a side bar, an attack-name box and a creature
 * illustration each slide in from an offset position, then later slide back and deactivate.
 * ShowCreatureAttackBarAndWait drives the sequence: show, play the creature's voice, then wait
 * according to the shared skip mode. In Manual mode it waits for a continue input, which Update
 * routes through ConfirmPrompt to a TaskCompletionSource; otherwise it waits a fixed delay. It
 * then hides the parts and waits for the longest hide tween. isFlipped, set on each show, mirrors
 * the canvas and the side bar offset.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.Localization;
using UnityEngine.UI;

public class FullscreenCreatureBarDisplayer : MonoBehaviour
{
    [SerializeField] private Canvas creatureBarCanvas;
    [SerializeField] private GameObject attackNameBox;
    [SerializeField] private GameObject sideBar;
    [SerializeField] private GameObject illustrationParent;
    [SerializeField] private TextMeshProUGUI attackNameText;
    [SerializeField] private TextMeshProUGUI creatureNameText;
    public float menuStayDuration = .35f;

    public float sideBarComeInDuration = .6f;
    public float sideBarComeOutDuration = .5f;

    public float attackNameComeInDuration = .15f;
    public float attackNameComeOutDuration = .15f;
    public float illustrationShowDelay = .1f;

    public float illustrationComeInDuration = .15f;

    public float illustrationComeOutDuration = .15f;
    public float illustrationOvershoot = .5f;
    public float sideBarDisplacement = 100f;

    public Vector2 attackBoxMoveAwayDisplacement;
    public Vector2 illustrationMoveAwayDisplacement;

    public Ease attackNameBoxComeInEase = Ease.OutBack;
    public RectTransform nextArrow;
    
    public bool isFlipped = false;

    /// <summary>
    /// Replaced on each manual wait; stays null until the first one.
    /// </summary>
    private TaskCompletionSource<bool> continueToNext;
    
    private Vector2 originalAttackBoxLocalPosition;
    private Vector2 originalSideBarLocalPosition;
    private Vector2 originalIllustrationLocalPosition;
    
    /// <summary>
    /// Static, so every displayer shares the same skip mode.
    /// </summary>
    public static AutoSkipTurnInjector.SkipTurnMode currentSkipTurnMode = AutoSkipTurnInjector.SkipTurnMode.Manual;

    private void Start()
    {
        originalAttackBoxLocalPosition = attackNameBox.transform.localPosition;
        originalSideBarLocalPosition = sideBar.transform.localPosition;
        originalIllustrationLocalPosition = illustrationParent.transform.localPosition;
        defaultMoveColor = attackNameText.color;
        
        // Bobs the arrow 10 units up and back forever, taking 0.5 s each way.
        nextArrow.DOLocalMoveY(nextArrow.localPosition.y + 10, .5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    private void Update()
    {
        // Polled every frame; ConfirmPrompt ignores the input unless a manual wait is pending.
        if (InputManager.ContinueDialogueAction.WasPerformedThisFrame())
        {
            ConfirmPrompt();
        }
    }

    public async Task ShowCreatureAttackBarAndWait(CreatureInstance creatureInstance, AttackInstance attackInstance, bool flipped = false)
    {
        ShowCreatureAttackBar(creatureInstance, attackInstance, flipped);
        // Delays the voice line by 0.15 s.
        DOVirtual.DelayedCall(.15f, () =>
            SoundsManager.PlayVoiceSound(creatureInstance.CreatureData
                .AttackFullscreenSound));
        if (currentSkipTurnMode == AutoSkipTurnInjector.SkipTurnMode.Manual)
        {
            nextArrow.gameObject.SetActive(true);
            
            // The new completion source is only created after this delay, so a press during it
            // hits a null or already completed source and is ignored. With the default 0.35 the
            // delay is 70 ms.
            await UniTask.Delay((int)(menuStayDuration * 200));
            
            continueToNext = new TaskCompletionSource<bool>();
            await continueToNext.Task;
        }
        else
        {
            nextArrow.gameObject.SetActive(false);
            
            // Auto waits menuStayDuration × 1000 ms (350 ms by default); any other non-Manual mode
            // waits × 400 (140 ms).
            await UniTask.Delay(currentSkipTurnMode == AutoSkipTurnInjector.SkipTurnMode.Auto ? (int)(menuStayDuration * 1000) : (int)(menuStayDuration * 400));
        }
        HideCreatureAttackBar();

        // Waits for the slowest hide tween; with the defaults 0.15, 0.15 and 0.5 that is 500 ms.
        await UniTask.Delay((int)(Mathf.Max(illustrationComeOutDuration, attackNameComeOutDuration,
                                        sideBarComeOutDuration) * 1000));
    }

    private void ConfirmPrompt()
    {
        if (continueToNext == null) return;
        // Guards against completing the same source twice.
        if (continueToNext.Task.Status == TaskStatus.RanToCompletion)
        {
            return;
        }
        
        continueToNext.SetResult(true);

    }
    
    public void ShowCreatureAttackBar(CreatureInstance creatureInstance, AttackInstance attackInstance, bool flipped = false)
    {
        isFlipped = flipped;

        // A 180° turn about Y mirrors the whole banner; the two texts get the same turn in
        // ShowAttackName, which cancels it so they read normally.
        creatureBarCanvas.transform.rotation = Quaternion.Euler(0, flipped ? 180 : 0, 0);

        ShowSideBar();

        // With no attack the name box is not shown, though HideCreatureAttackBar still tweens it
        // out.
        if (attackInstance != null)
        {
            ShowAttackName(attackInstance, creatureInstance);
        }

        ShowIllustration(creatureInstance);
    }

    public void HideCreatureAttackBar()
    {
        HideSideBar();
        HideAttackName();
        HideIllustration();
    }

    /// <summary>
    /// Offsets along the side bar's world up direction, negating x when flipped. Example: up (0,1)
    /// with displacement 100 gives the original position plus (0,100).
    /// </summary>
    private Vector3 GetSidebarAwayPosition()
    {
        Vector2 sidebarAwayDisplacement = sideBar.transform.up;
        sidebarAwayDisplacement.x *= isFlipped ? -1 : 1;
        return originalSideBarLocalPosition + sidebarAwayDisplacement * sideBarDisplacement;
    }

    private void ShowSideBar()
    {
        //get the direction against the top, otherwise it's wack

        Vector3 sidebarStart = GetSidebarAwayPosition();

        sideBar.transform.localPosition = sidebarStart;

        // Activated only after being placed at the offset, so it never shows at its resting spot
        // first.
        sideBar.SetActive(true);

        sideBar.transform.DOLocalMove(originalSideBarLocalPosition, sideBarComeInDuration).SetEase(Ease.OutSine);

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.fullscreenCreatureAppear);
    }

    private void HideSideBar()
    {
        Vector3 sidebarEnd = GetSidebarAwayPosition();

        sideBar.transform.DOLocalMove(sidebarEnd, sideBarComeOutDuration).SetEase(Ease.OutSine)
            .OnComplete(() => { sideBar.SetActive(false); });

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.fullscreenCreatureDisappear);
    }

    public LocalizedString highPriorityMoveString;
    public LocalizedString lowPriorityMoveString;
    
    public Color highPriorityMoveColor;
    public Color lowPriorityMoveColor;

    private Color defaultMoveColor;

    private void ShowAttackName(AttackInstance attackInstance, CreatureInstance creatureInstance)
    {
        attackNameText.text = attackInstance.AttackName;
        attackNameText.color = GetAttackNameColor(attackInstance);

        creatureNameText.text = GetAttackerName(creatureInstance, attackNameText.color);
        
        attackNameBox.transform.localPosition = originalAttackBoxLocalPosition + attackBoxMoveAwayDisplacement;
        creatureNameText.transform.SetLocalPositionAndRotation(creatureNameText.transform.localPosition, Quaternion.Euler(0, isFlipped ? 180 : 0, 0));
        attackNameText.transform.SetLocalPositionAndRotation(attackNameText.transform.localPosition, Quaternion.Euler(0, isFlipped ? 180 : 0, 0));
        attackNameBox.SetActive(true);
        // Rebuilds the layout now so the box size fits the new text before the tween starts.
        LayoutRebuilder.ForceRebuildLayoutImmediate(attackNameBox.GetComponent<RectTransform>());

        // The second SetEase argument is the overshoot amount for OutBack-style eases.
        attackNameBox.transform.DOLocalMove(originalAttackBoxLocalPosition, attackNameComeInDuration)
            .SetEase(attackNameBoxComeInEase, .5f);
    }

    /// <summary>
    /// A positive priority gets the high color, a negative one the low color, and zero gets the
    /// text color captured in Start.
    /// </summary>
    private Color GetAttackNameColor(AttackInstance attackInstance)
    {
        if (attackInstance.AttackPriority > 0)
        {
            return highPriorityMoveColor;
        }
        else if (attackInstance.AttackPriority < 0)
        { 
            return lowPriorityMoveColor;
        }
        
        return defaultMoveColor;
    }
    
    /// <summary>
    /// Reads the priority back from the chosen color. For a high-priority move it returns, for
    /// example, "Name  - &lt;color=#RRGGBBAA&gt;label&lt;/color&gt;", with the color written as 8
    /// hex digits.
    /// </summary>
    private string GetAttackerName(CreatureInstance creatureInstance, Color attackNameColor)
    {
        if (attackNameColor != highPriorityMoveColor && attackNameColor != lowPriorityMoveColor) return creatureInstance.CreatureName;
        LocalizedString priorityMoveString = attackNameColor == highPriorityMoveColor ? highPriorityMoveString : lowPriorityMoveString;
        
        return creatureInstance.CreatureName + "  - <color=#"+ ColorUtility.ToHtmlStringRGBA(attackNameColor) + ">" + priorityMoveString.GetLocalizedString() + "</color>";
    }

    private void HideAttackName()
    {
        Vector2 attackBoxEnd = originalAttackBoxLocalPosition + attackBoxMoveAwayDisplacement;
        attackNameBox.transform.DOLocalMove(attackBoxEnd, attackNameComeOutDuration).SetEase(Ease.OutQuad)
            .OnComplete(() => { attackNameBox.SetActive(false); });
    }

    private void ShowIllustration(CreatureInstance creatureInstance)
    {
        illustrationParent.transform.localPosition = originalIllustrationLocalPosition + illustrationMoveAwayDisplacement;
        illustrationParent.SetActive(true);
        // The Image must be on the illustration parent's first child.
        CardIllustrationDisplayer.LoadOffsetedIllustration(illustrationParent.transform.GetChild(0).GetComponent<Image>(), creatureInstance.CreatureFullscreenIllustration, creatureInstance.FullScreenIllustrationOffset);

            // The delay lets the illustration arrive shortly after the side bar and name box.
            illustrationParent.transform.DOLocalMove(originalIllustrationLocalPosition, illustrationComeInDuration)
                .SetEase(Ease.OutBack, illustrationOvershoot).SetDelay(illustrationShowDelay);
    }

    private void HideIllustration()
    {
        Vector2 illustrationEnd = originalIllustrationLocalPosition + illustrationMoveAwayDisplacement;
        illustrationParent.transform.DOLocalMove(illustrationEnd, illustrationComeOutDuration).SetEase(Ease.OutQuad)
            .OnComplete(() => { illustrationParent.SetActive(false); });
    }
}
