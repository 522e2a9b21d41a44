/*
 * Shows one info panel for each keyword found in an ability's description, under a card displayer.
 * GenerateKeywordBoxes gets the keyword list from KeywordParser and keeps one spawned panel per
 * keyword in a dictionary. New panels start hidden. Select and deselect callbacks call ShowInfo or
 * HideInfo, but only for the input device currently in use. ShowInfo waits until CanShowInfo
 * holds, rebuilds the panels, turns them on and plays the fade and punch-scale. Update hides the
 * panels again as soon as CanShowInfo stops holding.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class KeywordInfoManager : TokenInfoManager
{
    /// <summary>
    /// Holds at most one panel per keyword. GenerateKeywordBoxes adds and destroys entries so this
    /// matches the current keyword list.
    /// </summary>
    Dictionary<KeywordScriptableObject, GameObject> spawnedKeywordInfo = new();

    AbstractCardDisplayer cardDisplayer;
    RectTransform cardDisplayerRect;

    /// <summary>
    /// Must be set before GenerateKeywordBoxes runs. While it is null, generation returns early and
    /// no panels exist.
    /// </summary>
    public IKeywordable keywordableAbility;
    /// <summary>
    /// ShowInfo sets this before it starts waiting, so a HideInfo during the wait clears it and
    /// cancels the pending show.
    /// </summary>
    bool isShowingInfo;

    protected override void Start()
    {
        cardDisplayer = GetComponentInParent<AbstractCardDisplayer>();
        cardDisplayerRect = cardDisplayer.GetComponent<RectTransform>();
        infoParentRectTransform = tokenInfoParent.GetComponent<RectTransform>();

        // The first generation runs 0.1 seconds after Start, not at once. Until then the
        // dictionary is empty.
        Invoke(nameof(GenerateKeywordBoxes), 0.1f);
        xAnchorPosition = infoParentRectTransform.anchoredPosition.x;

    }

    protected override void Update()
    {
        base.Update();
        // Closes the panels once CanShowInfo turns false, even if no deselect callback arrives.
        if(isShowingInfo && !CanShowInfo())
            HideInfo();
    }

    /// <summary>
    /// The controller handlers ignore events while the mouse is in use, and the mouse handlers
    /// ignore them otherwise. Only one input path drives the panel at a time.
    /// </summary>
    public void OnControllerSelect()
    {
        if(InputManager.Instance.IsUsingMouse)
            return;
        ShowInfo();
    }

    public void OnControllerDeselect()
    {
        if(InputManager.Instance.IsUsingMouse)
            return;
        HideInfo();
    }

    public void OnMouseSelect()
    {
        if(!InputManager.Instance.IsUsingMouse)
            return;
        ShowInfo();
    }

    public void OnMouseDeselect()
    {
        if(!InputManager.Instance.IsUsingMouse)
            return;        
        HideInfo();
    }

    void SetKeywordDisplayersActive(bool enable)
    {
        // Iterates over a copied list rather than the dictionary values directly.
        foreach (GameObject keywordDisplayer in spawnedKeywordInfo.Values.ToList())
        {
            keywordDisplayer.SetActive(enable);
        }
    }
    
    void RefreshLayoutGroup()
    {
        VerticalLayoutGroup layoutGroup = infoParentRectTransform.GetComponent<VerticalLayoutGroup>();

        // Layout can only be rebuilt while the children are active, so hidden panels are switched
        // on for the rebuild and then off again. If only some were active, all end up inactive. An
        // empty dictionary counts as already active, so nothing is toggled.
        bool alreadyActive = spawnedKeywordInfo.All(x => x.Value.activeSelf);
        if(!alreadyActive)
            SetKeywordDisplayersActive(true);

        LayoutRebuilder.ForceRebuildLayoutImmediate(infoParentRectTransform);
        if(!alreadyActive)
            SetKeywordDisplayersActive(false);
    }

    void GenerateKeywordBoxes()
    {
       if(keywordableAbility == null)
            return;
       
       // The parser returns its cached list for a keywordable it has seen before, so the same list
       // object comes back on later calls.
       List<KeywordScriptableObject> keywords = KeywordParser.GetKeywordsInDescription(keywordableAbility);

       // Reconciles the panels with the list. With previous keywords {A,B} and current {B,C}: C
       // gets a new hidden panel, B's panel is refilled, and A's panel is destroyed.
       foreach(KeywordScriptableObject keyword in keywords)
       {
            if(!spawnedKeywordInfo.ContainsKey(keyword))
            {
                GameObject keywordDisplayerObject = Instantiate(tokenInfoPrefab, tokenInfoParent);
                PanelInfoDisplayer keywordDisplayer = keywordDisplayerObject.GetComponent<PanelInfoDisplayer>();
                keywordDisplayer.DisplayKeyword(keyword);
                
                keywordDisplayerObject.SetActive(false);
                spawnedKeywordInfo.Add(keyword, keywordDisplayerObject);
            }
            else
            {
                PanelInfoDisplayer keywordDisplayer = spawnedKeywordInfo[keyword].GetComponent<PanelInfoDisplayer>();
                keywordDisplayer.DisplayKeyword(keyword);
            }
       }
        
        // Takes a snapshot of the keys because entries are removed inside the loop.
        foreach(KeywordScriptableObject keyword in spawnedKeywordInfo.Keys.ToList())
        {
            if(!keywords.Contains(keyword))
            {
                Destroy(spawnedKeywordInfo[keyword]);
                spawnedKeywordInfo.Remove(keyword);
            }
        }
        
        RefreshLayoutGroup();
    }

    bool CanShowInfo()
    {
        // An open right-click menu allows showing regardless of the card's selection state.
        if(RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen)
            return true;

        return cardDisplayer.ButtonSelectedHandler.IsSelected;
    }

    /// <summary>
    /// This is async void, so callers don't wait for it. If CanShowInfo is false, it waits frame by
    /// frame until it turns true.
    /// </summary>
    public override async void ShowInfo()
    {
        if(isShowingInfo)
            return;
        isShowingInfo = true;

        if(!CanShowInfo())
        {
            await UniTask.WaitUntil(CanShowInfo);
            // HideInfo may have run during the wait and cleared the flag, in which case the show
            // is abandoned.
            if(!isShowingInfo)
                return;
        }

        if(!isShowingInfo)
            return;

        // Regenerates on every show so the panels follow the current keywordable.
        GenerateKeywordBoxes();

        SetKeywordDisplayersActive(true);
        
        FadeIn();
        PopIn();
        PreventRotation();
    }

    float GetYOffset() => GetYOffset(infoParentRectTransform);

    Vector2 GetAdjustedAnchorPosition()
    {
        RectTransform cardRect = cardDisplayerRect;
        Vector2 resultAnchoredPosition = infoParentRectTransform.anchoredPosition;

        // Mirrors the x offset by screen side. With x = 150, a card on the right of the screen
        // gives -150 and one on the left gives 150.
        resultAnchoredPosition.x = IsRectTransformAtRightOfScreen(cardRect) ? -Mathf.Abs(resultAnchoredPosition.x) : Mathf.Abs(resultAnchoredPosition.x);

        float originalYAnchoredPosition = infoParentRectTransform.anchoredPosition.y;
        // Zeroes y only while GetYOffset runs, so the offset is measured from zero and not from
        // the previously applied offset. The original y is then restored.
        infoParentRectTransform.anchoredPosition = new Vector2(infoParentRectTransform.anchoredPosition.x, 0);
        resultAnchoredPosition.y = GetYOffset();
        infoParentRectTransform.anchoredPosition = new Vector2(infoParentRectTransform.anchoredPosition.x, originalYAnchoredPosition);

        return resultAnchoredPosition;
    }

    protected override void AdjustPosition()
    {
        infoParentRectTransform.anchoredPosition = GetAdjustedAnchorPosition();
    }

    void PopIn()
    {
        // Passing true completes any running tween before the new punch starts, so repeated shows
        // don't stack scale changes.
        infoParentRectTransform.DOKill(true);
        infoParentRectTransform.DOPunchScale(Vector3.one * 0.1f, 0.2f);
    }

    public override void HideInfo()
    {
        if(!isShowingInfo)
            return;
        
        canvasGroup.DOKill();
        // Fades out over 0.1 seconds and deactivates the panels only when the fade completes. The
        // flag is cleared at once, so a new ShowInfo can start straight away.
        canvasGroup.DOFade(0, 0.1f).OnComplete(()=>SetKeywordDisplayersActive(false));

        isShowingInfo = false;
    }
}
