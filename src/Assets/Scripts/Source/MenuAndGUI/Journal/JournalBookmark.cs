/*
 * Drives one journal tab: a bookmark that slides left when hovered or chosen and back when
 * neither, and shows or hides its page along with it. Choose and Unchoose set the chosen flag, and
 * OnEnable replays it, so a re-enabled bookmark returns to the same state. Hover and
 * controller-focus calls only slide the tab and toggle the outline, and they leave a chosen tab
 * out. Every slide goes through one tween, which is killed before a new one starts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class JournalBookmark : MonoBehaviour
{
    public float leftMoveAmount = 100f;
    public GameObject page;
    [SerializeField] private Image outline;
    public UnityEvent onBeforeBookmarkSelected;
    public UnityEvent onBookmarkSelected;

    private RectTransform bookmark;
    private float initialAnchorPosX;
    private bool chosen;
    
    private Tween moveTween;
    
    private bool initialized;
    
    /// <summary>
    /// Runs at most once; OnEnable calls it first because ShowPage and HidePage tween the cached
    /// RectTransform.
    /// </summary>
    private void Initialize()
    {
        if (initialized) return;
        
        bookmark = GetComponent<RectTransform>();
        initialAnchorPosX = bookmark.anchoredPosition.x;
        
        initialized = true;
    }

    private void OnEnable()
    {
        Initialize();
        
        if (chosen)
        {
            ShowPage();
        }
        else
        {
            HidePage();       
        }
    }
    
    public void Choose()
    {
        chosen = true;
        ShowPage();
    }

    public void Unchoose()
    {
        chosen = false;
        HidePage();
        outline.enabled = false;
    }

    /// <summary>
    /// Listeners get the before event while the page is still in its old state, and the after event
    /// once it is active.
    /// </summary>
    private void ShowPage()
    {
        MoveToLeft();
        onBeforeBookmarkSelected?.Invoke();
        {
            if (page != null)
            {
                page.SetActive(true);
            }
        }
        onBookmarkSelected?.Invoke();
    }
    
    private void HidePage()
    {
        MoveToRight();
        if (page != null)
        {
            page.SetActive(false);
        }

    }

    public GameObject GetPageFirstButton()
    {
        if (page == null) return null;
        
        GameObject result = null;
        foreach (var button in page.GetComponentsInChildren<Button>())
        {
            if (button.gameObject.activeInHierarchy && button.interactable)
            {
                result = button.gameObject;
                break;
            }
        }
        return result;
    }
    
    public void OnSelect()
    {
        outline.enabled = true;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.bookmarkHovered);

        if (chosen) return;
        
        MoveToLeft();
    }

    public void OnSelectController()
    {
        if (InputManager.Instance.IsUsingMouse) return;
        OnSelect();
    }

    /// <summary>
    /// Killing the running tween keeps two slides from fighting over x. SetUpdate(true) runs it on
    /// unscaled time, so it still plays while time is paused.
    /// </summary>
    private void MoveToLeft()
    {
        moveTween?.Kill();
        moveTween = bookmark.DOAnchorPosX(-leftMoveAmount, 0.2f).SetUpdate(true);
    }

    private void MoveToRight()
    {
        moveTween?.Kill();
        moveTween = bookmark.DOAnchorPosX(0, 0.2f).SetUpdate(true);
    }
    
    public void OnDeselect()
    {
        outline.enabled = false;

        if (chosen) return;
        
        MoveToRight();
    }

    public void OnDeselectController()
    {
        if (chosen || InputManager.Instance.IsUsingMouse) return;
        OnDeselect();
    }
}
