/*
 * Slides a left and a right UI holder off screen, or back to their start positions, every frame
 * based on board display mode, attack selection, open inventories, hand-card hover and tutorial
 * flags. Each Holder records its resting position, its shown flag and its current tween, so a side
 * tweens only when its wanted state changes. Hiding is a relative move by a displacement whose x
 * is mirrored for the left side.
 */
using DG.Tweening;
using DisplayScripts;
using UnityEngine;

public class HoldersDisplayManager : MonoBehaviour
{
    [SerializeField] private RectTransform leftHolder;
    [SerializeField] private RectTransform rightHolder;

    public float showHolderDuration = .5f;
    public Ease showHolderEase = Ease.OutBack;

    public float hideHolderDuration = .5f;
    public Ease hideHolderEase = Ease.OutBack;

    /// <summary>
    /// The left side negates x: the default (1000,-1000) moves left by (-1000,-1000) and right by
    /// (1000,-1000).
    /// </summary>
    public Vector3 moveAwayDisplacement = new Vector3(1000, -1000, 0);
    
    public bool leftBlockedByTutorial;
    public bool rightBlockedByTutorial;

    public static HoldersDisplayManager Instance { get; private set; }
    
    [SerializeField] private float maxCameraYToShowHolders = 5;
    
    // Data used to keep track of whether holders should be shown, for each holder.
    private Holder leftHolderData;
    /// <summary>
    /// Created in Start, so IsLeftHolderShown and IsRightHolderShown need Start to have run.
    /// </summary>
    private Holder rightHolderData;
    
    private class Holder
    {
        public RectTransform rectTransform;
        public Vector3 initialPosition;
        public bool isShown;
        public Tween moveTween;

        public Holder(RectTransform rectTransform, bool isShown, Vector3 initialPosition)
        {
            this.rectTransform = rectTransform;
            this.isShown = isShown;
            this.initialPosition = initialPosition;
        }
    }
    
    public bool IsLeftHolderShown => leftHolderData.isShown;
    public bool IsRightHolderShown => rightHolderData.isShown;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        leftHolderData = new Holder(leftHolder, true, leftHolder.localPosition);
        rightHolderData = new Holder(rightHolder, true, rightHolder.localPosition);
    }

    // Update is called once per frame
    void Update()
    {
        RefreshHoldersDisplay();
    }

    /// <summary>
    /// The order sets precedence. Tutorial flags and the three blocking modes win first, and attack
    /// selection then forces both holders shown even if an inventory is open or a hand card is
    /// hovered.
    /// </summary>
    private bool ShouldHolderBeShown(bool isLeft)
    {
        if (leftBlockedByTutorial && isLeft || rightBlockedByTutorial && !isLeft) return false;
        
        if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.TurnProgress)
        {
            return false;
        }
        
        if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.OtherAnimation)
        {
            return false;
        }
        
        if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer)
        {
            return false;
        }

        if (BoardDisplayManager.Instance.IsSelectingAttacks)
        {
            return true;
        }

        if (InventoryDisplayManager.IsAnyInventoryDisplayed)
        {
            return false;
        }
        
        if (BoardDisplayManager.Instance.IsHoveringHandCard)
        {
            return false;
        }
        return true;
    }

    public void RefreshHoldersDisplay()
    {
        if (ShouldHolderBeShown(true))
        {
            ShowHolder(true);
        }
        else
        {
            HideHolder(true);
        }

        if (ShouldHolderBeShown(false))
        {
            ShowHolder(false);
        }
        else
        {
            HideHolder(false);
        }
    }

    private void ShowHolder(bool isLeft)
    {
        Holder holder = GetHolder(isLeft);
        
        if (holder.isShown) return;
        // Kills any running tween so two moves never fight over the holder.
        holder.moveTween?.Kill();
        holder.moveTween = holder.rectTransform.DOLocalMove(holder.initialPosition, showHolderDuration).SetEase(showHolderEase);
        holder.isShown = true;
    }

    private void HideHolder(bool isLeft)
    {
        Holder holder = GetHolder(isLeft);

        if (!holder.isShown) return;
        holder.moveTween?.Kill();
        // Relative to the current position, while ShowHolder returns to the absolute
        // initialPosition. Hiding part-way through a show therefore offsets from where the holder
        // is, and the next show still lands exactly on its start.
        holder.moveTween = holder.rectTransform.DOBlendableLocalMoveBy(new Vector3(isLeft ? -moveAwayDisplacement.x : moveAwayDisplacement.x, moveAwayDisplacement.y, 0), hideHolderDuration).SetEase(hideHolderEase);
        holder.isShown = false;
    }

    private Holder GetHolder(bool isLeft)
    {
        return isLeft ? leftHolderData : rightHolderData;
    }
}
