/*
 * Shows a panel of token info entries next to a selected creature card and fades it out when the
 * card is unselected. Start hooks ShowInfo and HideInfo to the parent card displayer's selection
 * events and caches the panel's rect and starting x anchor. ShowInfo matches the spawned entries
 * to the creature's current tokens, so entries are only added or destroyed, never rebuilt. It also
 * adds or removes one shared limited-turns entry, then fades in. Every frame, Update keeps the
 * panel upright and shifts it vertically so its first and last entries stay on screen.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class TokenInfoManager : MonoBehaviour
{
    [SerializeField]
    protected GameObject tokenInfoPrefab;
    [SerializeField]
    protected Transform tokenInfoParent;
    [SerializeField]
    protected CanvasGroup canvasGroup;

    protected RectTransform infoParentRectTransform;
    private RectTransform creatureCardDisplayerRect;
    private GameObject spawnedLimitedTurnsKeyword;

    /// <summary>
    /// Maps each token to its spawned entry, so repeated ShowInfo calls only touch tokens that
    /// appeared or disappeared since the last call.
    /// </summary>
    private Dictionary<TokenInstance, GameObject> spawnedTokenInfo = new Dictionary<TokenInstance, GameObject>();

    /// <summary>
    /// When true, ShouldDisplayTokenInfo shows this panel only for cards on the left half of the
    /// screen. When false, it shows it only for cards on the right half.
    /// </summary>
    public bool isRightSide;
    /// <summary>
    /// Skips the screen-side check in ShowInfo and makes HideInfo return at once, so the panel
    /// stays visible.
    /// </summary>
    public bool forceDisplay;

    /// <summary>
    /// The panel's x anchor as captured in Start; PreventRotation puts it back so only the y anchor
    /// changes.
    /// </summary>
    protected float xAnchorPosition;

    protected virtual void Start()
    {
        // Needs an AbstractCardDisplayer above this object. ShowInfo also needs it to be a
        // CreatureCardDisplayer.
        var buttonSelectedHandler = GetComponentInParent<DisplayScripts.AbstractCardDisplayer>().ButtonSelectedHandler;
        buttonSelectedHandler.onCardSelected += ShowInfo;
        buttonSelectedHandler.onCardUnselected += HideInfo;

        infoParentRectTransform = tokenInfoParent.GetComponent<RectTransform>();
        creatureCardDisplayerRect = GetComponentInParent<DisplayScripts.AbstractCardDisplayer>().GetComponent<RectTransform>();

        xAnchorPosition = infoParentRectTransform.anchoredPosition.x;
    }

    protected virtual void Update()
    {
        var rightClickPanel = RightClickPanel.Instance;
        // While the right-click menu is open, the panel is flattened and re-anchored every frame,
        // not only when it is shown.
        if (rightClickPanel != null && rightClickPanel.IsMenuOpen)
        {
            PreventRotation();
        }

        AdjustPosition();
    }

    protected bool ShouldDisplayTokenInfo(CreatureInstance creature)
    {
        // The null-conditional gives null when the creature has no current player state, and that
        // case is treated like a card with no board rect.
        var creatureRectTransform = creature.CurrentPlayerState?.BattleState.BattleManager.boardDisplayManager.GetCardRectTransform(creature);
        if (creatureRectTransform == null)
        {
            // A creature with no rect on the board always gets its info shown, whatever the side.
            return true;
        }

        if (isRightSide)
        {
            // Example: isRightSide is true and the card is at screen x 300 on a 1920-wide screen.
            // 300 is not above 960, so the info is shown.
            return !IsRectTransformAtRightOfScreen(creatureRectTransform);
        }
        else
        {
            return IsRectTransformAtRightOfScreen(creatureRectTransform);
        }
    }

    protected bool IsRectTransformAtRightOfScreen(RectTransform rectTransform)
    {
        // The rect's world position is converted to screen pixels with the main camera. A point
        // exactly at the centre counts as left.
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, rectTransform.position);

        float center = Screen.width / 2f;
        return screenPosition.x > center;
    }

    public virtual void ShowInfo()
    {
        var creatureCardDisplayer = GetComponentInParent<DisplayScripts.CreatureCardDisplayer>();
        var creatureDisplayed = creatureCardDisplayer.DisplayedCreature;
        if (!ShouldDisplayTokenInfo(creatureDisplayed) && !forceDisplay)
        {
            return;
        }

        // Delete token info no longer present
        List<TokenInstance> toRemoveTokenInfo = new List<TokenInstance>();
        // Stale keys are gathered first because removing them from the dictionary while
        // enumerating its Keys would throw.
        foreach (var token in spawnedTokenInfo.Keys)
        {
            if (!creatureDisplayed.TokenInstances.Contains(token))
            {
                toRemoveTokenInfo.Add(token);
            }
        }
        foreach (var tokenToRemove in toRemoveTokenInfo)
        {
            Destroy(spawnedTokenInfo[tokenToRemove]);
            spawnedTokenInfo.Remove(tokenToRemove);
        }

        // Spawn token info that aren't present yet
        foreach (var token in creatureDisplayed.TokenInstances)
        {
            if (spawnedTokenInfo.ContainsKey(token))
            {
                continue;
            }

            // Invisible tokens get no entry, except the armor token, which is listed even when
            // invisible.
            if (token.IsInvisible && token.TokenData != ConstantsManager.BattleConfig.armorToken)
            {
                continue;
            }

            var spawnedToken = SpawnTokenInfo(token);
            spawnedTokenInfo.Add(token, spawnedToken);
        }

        // A token with NumberOfTurnsLeft of 0 or more counts as limited. However many there are,
        // only one keyword entry is spawned, and it is a child of the same parent that GetYOffset
        // measures.
        bool hasLimitedTurns = creatureDisplayed.TokenInstances.Any(x => x.NumberOfTurnsLeft >= 0);
        if (!hasLimitedTurns && spawnedLimitedTurnsKeyword != null)
        {
            // Destroy limited turns keyword
            Destroy(spawnedLimitedTurnsKeyword);
            spawnedLimitedTurnsKeyword = null;
        }
        else if (hasLimitedTurns && spawnedLimitedTurnsKeyword == null)
        {
            // Spawn limited turns keyword
            spawnedLimitedTurnsKeyword = Instantiate(tokenInfoPrefab, tokenInfoParent);
            spawnedLimitedTurnsKeyword.GetComponent<PanelInfoDisplayer>().DisplayKeyword(ConstantsManager.BattleConfig.limitedTurnsKeyword);
        }

        // FadeIn kills any running tween first, including a delayed fade-out from HideInfo, so
        // selecting again quickly does not leave the panel hidden.
        FadeIn();

        PreventRotation();
    }

    protected void FadeIn()
    {
        canvasGroup.DOKill();
        canvasGroup.DOFade(1, 0.2f);
    }

    /// <summary>
    /// Hides the panel by fading its alpha to 0 over 0.2 s after a 0.1 s delay. The entries are
    /// kept, so the next ShowInfo only reconciles them.
    /// </summary>
    public virtual void HideInfo()
    {
        if (forceDisplay)
        {
            return;
        }
        // To avoid glitches
        canvasGroup.DOFade(0, 0.2f).SetDelay(0.1f);
    }

    /// <summary>
    /// The prefab must carry a PanelInfoDisplayer, which fills the entry from the token.
    /// </summary>
    private GameObject SpawnTokenInfo(TokenInstance token)
    {
        var spawnedToken = Instantiate(tokenInfoPrefab, tokenInfoParent);
        spawnedToken.GetComponent<PanelInfoDisplayer>().DisplayToken(token);

        return spawnedToken;
    }

    /// <summary>
    /// Clears world rotation so the entries stay upright on a rotated card. It pins world z to 90
    /// and restores the starting x anchor, so only the y anchor can drift.
    /// </summary>
    protected void PreventRotation()
    {
        tokenInfoParent.eulerAngles = Vector3.zero;
        tokenInfoParent.position = new Vector3(tokenInfoParent.position.x, tokenInfoParent.position.y, 90); // Totally not a random number
        infoParentRectTransform.anchoredPosition = new Vector2(xAnchorPosition, infoParentRectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// Returns a y shift in the parent's local units that brings overflowing entries back on
    /// screen. Only the last child (treated as the bottom) and the first child (treated as the top)
    /// are measured. Bottom overflow is checked first and wins.
    /// </summary>
    protected float GetYOffset(Transform infoParent)
    {
        if (infoParent.childCount == 0)
        {
            return 0;
        }

        float screenMinBoundary = 0;
        float screenMaxBoundary = Screen.height - 1;

        var lastChild = infoParent.GetChild(infoParent.childCount - 1).GetComponent<RectTransform>();
        Vector2 lastBottom, lastTop;
        (lastTop, lastBottom) = GetScreenTopAndBottom(lastChild);

        // Example: the last child spans screen y from -60 to 40, so 60 of its 100 pixels (0.6) are
        // below 0. With sizeDelta.y 80 the shift is 48 + 10 = 58 upward.
        if (screenMinBoundary - lastBottom.y > 0)
        {
            float percentageUnder = GetPercentageUnderScreenMin(lastTop.y, lastBottom.y, screenMinBoundary);
            // The overflow fraction is measured in screen pixels and multiplied by the local
            // height, which turns it into anchored-position units.
            float offset = lastChild.sizeDelta.y * percentageUnder;
            return offset + 10;
        }

        var firstChild = infoParent.GetChild(0).GetComponent<RectTransform>();
        Vector2 firstBottom, firstTop;
        (firstTop, firstBottom) = GetScreenTopAndBottom(firstChild);

        // The top boundary is Screen.height - 1, and overflow there gives a negative shift of the
        // same form, moving the panel down by 10 extra units.
        if (screenMaxBoundary - firstTop.y < 0)
        {
            float percentageAbove = GetPercentageAboveScreenMax(firstTop.y, firstBottom.y, screenMaxBoundary);
            float offset = firstChild.sizeDelta.y * percentageAbove;
            return -offset - 10;
        }

        return 0;

        float GetPercentageUnderScreenMin(float yTop, float yBottom, float screenMin)
        {
            var rectHeight = yTop - yBottom;
            var underScreen = screenMin - yBottom;
            return underScreen / rectHeight;
        }

        float GetPercentageAboveScreenMax(float yTop, float yBottom, float screenMax)
        {
            var rectHeight = yTop - yBottom;
            var aboveScreen = yTop - screenMax;
            return aboveScreen / rectHeight;
        }
    }

    protected virtual void AdjustPosition()
    {
        // Runs every frame from Update; the x anchor is kept and only y is replaced.
        infoParentRectTransform.anchoredPosition = GetAdjustedAnchorPosition();
    }

    private Vector2 GetAdjustedAnchorPosition()
    {
        Vector2 targetPos = new Vector2(infoParentRectTransform.anchoredPosition.x, infoParentRectTransform.anchoredPosition.y);

        // Put below card to not take into account the card pos in calculation
        float oldY = infoParentRectTransform.anchoredPosition.y;
        // Measuring from y = 0 makes the offset depend on the unshifted layout. Measuring the
        // already shifted panel would find no overflow and return 0, so the panel would jump back
        // and forth between frames.
        infoParentRectTransform.anchoredPosition = new Vector2(infoParentRectTransform.anchoredPosition.x, 0);
        targetPos.y = GetYOffset(tokenInfoParent);
        infoParentRectTransform.anchoredPosition = new Vector2(infoParentRectTransform.anchoredPosition.x, oldY);

        return targetPos;
    }

    /// <summary>
    /// Picks the first world corner with the highest y and the first with the lowest, then converts
    /// both to screen points. Only their y values are used by GetYOffset.
    /// </summary>
    internal static (Vector2 Top, Vector2 Bottom) GetScreenTopAndBottom(RectTransform rt)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        var top = corners.Where(x => x.y == corners.Max(y => y.y)).First();
        var bottom = corners.Where(x => x.y == corners.Min(y => y.y)).First();

        // Target screen requires 2D conversion
        var topScreen = RectTransformUtility.WorldToScreenPoint(Camera.main, top);
        var bottomScreen = RectTransformUtility.WorldToScreenPoint(Camera.main, bottom);
        return (topScreen, bottomScreen);
    }
}
