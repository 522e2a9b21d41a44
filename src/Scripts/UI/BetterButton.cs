/*
 * Extends Unity's Button so directional navigation skips targets it should not reach, and plays a
 * chosen click sound on submit or click. Each FindSelectableOn override asks the base for a
 * neighbour, then keeps stepping in the same direction from each rejected one until
 * CanReachSelectable accepts it or no neighbour remains. Reachability depends on canvas ancestry
 * and on InputManager's obstruction test, which ignores obstructersThatDontCount; the same test,
 * run every half second from Update, can switch interactable off. disablePress swallows submit,
 * pointer-down and click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BetterButton : Button
{
    public bool onlyAllowNavigationWithinParentCanvas = false;
    public bool allowNanigationWithinGrandparentCanvas = false;
    public bool allowNavigationToObstructedSelectables = false;
    public bool disablePress = false;
    public ClickSound clickSound = ClickSound.PopupButton;
    public bool makeNonInteractableWhenObstructed = false;

    private Canvas parentCanvas = null;
    private Canvas grandparentCanvas = null;

    /// <summary>
    /// Unscaled seconds elapsed since the last obstruction check.
    /// </summary>
    private float refreshTimer = 0;

    public List<GameObject> obstructersThatDontCount = new List<GameObject>();

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        if (makeNonInteractableWhenObstructed)
        {
            // Unscaled time keeps the check running while time scale is zero.
            refreshTimer += Time.unscaledDeltaTime;
            if(refreshTimer >= 0.5f)
            {
                RefreshInteractability();
                refreshTimer = 0f;
            }
        }
    }


    /// <summary>
    /// A null target is accepted so the search loops end when navigation runs out. With the canvas
    /// restriction on, a target under a different canvas passes only through the grandparent rule,
    /// and it then skips the obstruction check; a target in the same canvas still goes through that
    /// check.
    /// </summary>
    private bool CanReachSelectable(Selectable select)
    {
        if (select == null)
        {
            return true;
        }
        if (onlyAllowNavigationWithinParentCanvas)
        {
            // Canvases are looked up on first use and cached; a button later moved under another
            // canvas keeps the cached ones.
            if (parentCanvas == null)
            {
                parentCanvas = GetComponentInParent<Canvas>();
            }
            if (grandparentCanvas == null)
            {
                grandparentCanvas = GetGrandparentCanvas(parentCanvas);
            }
            if (parentCanvas != null)
            {
                Canvas otherCanvas = select.GetComponentInParent<Canvas>();
                if (otherCanvas != parentCanvas)
                {
                    if (allowNanigationWithinGrandparentCanvas)
                    {
                        // Accepts a target whose canvas is this button's grandparent canvas, or a
                        // sibling nested canvas sharing that same grandparent.
                        if (otherCanvas == grandparentCanvas || GetGrandparentCanvas(otherCanvas) == grandparentCanvas)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }
        if (InputManager.IsSelectableObstructed(select, false, obstructersThatDontCount) && !allowNavigationToObstructedSelectables)
        {
            return false;
        }
        return true;
    }

    private void RefreshInteractability()
    {
        // Inactive buttons keep whatever interactable state they last had.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (makeNonInteractableWhenObstructed)
        {
            interactable = !InputManager.IsSelectableObstructed(this, false, obstructersThatDontCount);
        }
    }

    private Canvas GetGrandparentCanvas(Canvas canvas)
    {
        if (canvas == null)
        {
            return null;
        }
        // Searching from the parent transform skips the canvas itself, returning the next
        // enclosing canvas, or null at the root.
        return canvas.transform.parent?.GetComponentInParent<Canvas>();
    }
    public override Selectable FindSelectableOnLeft()
    {
        Selectable selectable = base.FindSelectableOnLeft();
        // The search continues through the rejected selectable's own method, so a BetterButton
        // neighbour applies its own rules as well.
        while(!CanReachSelectable(selectable))
        {
            selectable = selectable.FindSelectableOnLeft();
        }
        return selectable;
    }
    public override Selectable FindSelectableOnRight()
    {
        Selectable selectable = base.FindSelectableOnRight();
        while(!CanReachSelectable(selectable))
        {
            selectable = selectable.FindSelectableOnRight();
        }
        return selectable;
    }

    public override Selectable FindSelectableOnUp()
    {
        Selectable selectable = base.FindSelectableOnUp();
        while(!CanReachSelectable(selectable))
        {
            selectable = selectable.FindSelectableOnUp();
        }
        return selectable;
    }

    public override Selectable FindSelectableOnDown()
    {
        Selectable selectable = base.FindSelectableOnDown();
        while(!CanReachSelectable(selectable))
        {
            selectable = selectable.FindSelectableOnDown();
        }
        return selectable;
    }

    public enum ClickSound
    {
        None,
        PopupButton,
        RandomDice,
        Notebook,
        Bookmark,
        TitleScreenButton,
        TitleScreenCancelButton,
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        if (disablePress)
        {
            return;
        }
        // The sound plays before the base handler fires the click.
        PlaySound();
        base.OnSubmit(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (disablePress)
        {
            return;
        }
        // Returning early also keeps the button from entering its pressed visual state.
        base.OnPointerDown(eventData);
    }
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (disablePress)
        {
            return;
        }
        PlaySound();
        base.OnPointerClick(eventData);
    }

    private void PlaySound()
    {
        // ClickSound.None matches no case, so that setting stays silent.
        switch (clickSound)
        {
            case ClickSound.PopupButton:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.click);
                break;
            case ClickSound.RandomDice:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.randomRerollClick);
                break;
            case ClickSound.Notebook:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.notebookClick);
                break;
            case ClickSound.Bookmark:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.bookmarkClicked);
                break;
            case ClickSound.TitleScreenButton:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.titleScreenClickValidate);
                break;
            case ClickSound.TitleScreenCancelButton:
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.titleScreenBackCancel);
                break;
        }
    }
}
