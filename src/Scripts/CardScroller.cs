/*
 * Scrolls a vertical list of child rects by moving their parent RectTransform with DOTween tweens.
 * While the card's ButtonSelectedHandler reports it as selected, Update turns InputManager wheel
 * input into fixed-size scroll steps. Otherwise, when the children are taller than the parent's
 * parent and this card is not the one DragDropManager holds, a slow looping passive scroll runs.
 * Each frame Update also pulls the list back into range with a short rectifier tween, moves toward
 * an element requested through ScrollTowards, and shows each arrow only when scrolling that way is
 * possible.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace DisplayScripts
{
    /// <summary>
    /// Start reads the ButtonSelectedHandler with GetComponent, and IsSelected dereferences it
    /// every frame, so the component has to be present.
    /// </summary>
    [RequireComponent(typeof(ButtonSelectedHandler))]
    public class CardScroller : MonoBehaviour
    {
        public Transform contentListParent;
        public Transform contentListCenter;
        /// <summary>
        /// Distance in local units for one wheel step, and for each five-second passive cycle;
        /// scrolling down adds it to the parent's local y, scrolling up subtracts it.
        /// </summary>
        public float scrollAmount = 60.0f;
        public float scrollFactor = 0.75f;
        public float scrollDuration = 0.15f;
        /// <summary>
        /// Passed together with scrollEase to SetEase in ApplyScrollAnimation.
        /// </summary>
        public float overshoot = 2.0f;
        public Ease scrollEase = Ease.InOutSine;

        [SerializeField] private RectTransform upArrow;
        [SerializeField] private RectTransform downArrow;

        private int contentIndex = 0;

        private Tween scrollTween;
        private Tween passiveScrollTween;
        private Tween rectifierScrollTween;

        private ButtonSelectedHandler cardSelectedHandler;
        /// <summary>
        /// Cache of the children counted for bounds checks, rebuilt by RefreshContentRectsHeight;
        /// IsScrollTooLow and IsLastElementVisible read only its last entry.
        /// </summary>
        private List<ContentRect> contentRectsHeight = new List<ContentRect>();

        private bool IsSelected => cardSelectedHandler.IsSelected;

        [SerializeField] private float arrowMovementAmplitude = 10f;
        private bool passiveScrollDirectionIsDown = true;

        private RectTransform contentListParentRectTransform;
        /// <summary>
        /// Top limit of the list: a local y below it counts as too high, and a local y above it
        /// means there is room to scroll up.
        /// </summary>
        private float initialParentLocalYPosition;
        private bool tryToScrollTowardsSpecificElement;
        private RectTransform elementToScrollTowards;
        private Tween scrollTowardsTween;
        private CardDragger cardDragger;

        private void Awake()
        {
            // Cached in Awake so the starting y is captured before any tween has moved the parent.
            contentListParentRectTransform = contentListParent.GetComponent<RectTransform>();
            initialParentLocalYPosition = contentListParentRectTransform.localPosition.y;
        }

        // Start is called before the first frame update
        private void Start()
        {
            cardSelectedHandler = GetComponent<ButtonSelectedHandler>();
            cardDragger = GetComponent<CardDragger>();

            cardSelectedHandler.onCardSelected += OnCardHovered;
            cardSelectedHandler.onCardUnselected += OnCardUnhovered;
        }
        private void OnEnable()
        {
            // Each arrow bobs by arrowMovementAmplitude from its current anchored y, taking one
            // second each way and looping forever until OnDisable kills it.
            upArrow.DOAnchorPosY(upArrow.anchoredPosition.y + arrowMovementAmplitude, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            downArrow.DOAnchorPosY(downArrow.anchoredPosition.y - arrowMovementAmplitude, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        // Update is called once per frame
        private void Update()
        {
            if (IsSelected)
            {
                if (InputManager.HasScrolledUpThisFrame())
                {
                    Scroll(false);
                }
                else if (InputManager.HasScrolledDownThisFrame())
                {
                    Scroll();
                }
            }
            // A rectifier tween starts only if none is running, and it first kills the other move
            // tweens so they cannot push against the correction.
            if (IsScrollTooHigh() || IsScrollTooLow())
            {
                if (!rectifierScrollTween.IsActive())
                {
                    if(scrollTween.IsActive())
                    {
                        scrollTween.Kill();
                    }
                    if (scrollTowardsTween.IsActive())
                    {
                        scrollTowardsTween.Kill();
                        tryToScrollTowardsSpecificElement = false;
                    }
                    // A running passive scroll is reversed here: after going too high it next runs
                    // downward, and after going too low it next runs upward.
                    if (passiveScrollTween.IsActive())
                    {
                        StopPassiveSlowScroll();
                        if(IsScrollTooHigh())
                        {
                            passiveScrollDirectionIsDown = true;
                        }
                        else
                        {
                            passiveScrollDirectionIsDown = false;
                        }
                    }
                    // Too high snaps the parent back to its starting local y; too low moves the
                    // parent's world y to contentListCenter's y.
                    if (IsScrollTooHigh())
                    {
                        rectifierScrollTween = contentListParentRectTransform.DOLocalMoveY(initialParentLocalYPosition, 0.15f).SetEase(Ease.OutSine);
                    }
                    else
                    {
                        rectifierScrollTween = contentListParentRectTransform.DOMoveY(contentListCenter.position.y, 0.15f).SetEase(Ease.OutSine);
                    }
                }
            }
            if(ShouldPassiveScroll())
            {
                if(!passiveScrollTween.IsActive())
                {
                    PlayPassiveSlowScroll();
                }
            }
            else if(!ShouldPassiveScroll() && passiveScrollTween.IsActive())
            {
                StopPassiveSlowScroll();
            }

            // scrollDesired is the world-space gap between the center marker and the target. For
            // example, a target 20 units below center gives 20, so the next 0.1 s tween moves the
            // parent up by 60 local units. Each frame re-measures once the tween ends, until the
            // gap is under one unit.
            if (tryToScrollTowardsSpecificElement && elementToScrollTowards != null)
            {
                float scrollDesired = contentListCenter.position.y - elementToScrollTowards.position.y;
                if (Mathf.Abs(scrollDesired) < 1f)
                {
                    tryToScrollTowardsSpecificElement = false;
                    return;
                }

                if (!scrollTowardsTween.IsActive())
                    scrollTowardsTween = contentListParentRectTransform.DOBlendableLocalMoveBy(new Vector3(0, scrollDesired * 3f, 0), .1f).SetEase(Ease.Linear);
            }

            // When the bottom is reached while scrolling down passively, the tween is killed and
            // the direction flipped, so the next frame's ShouldPassiveScroll check restarts it
            // upward.
            if(!CanScroll(true) && passiveScrollDirectionIsDown && passiveScrollTween.IsActive())
            {
                StopPassiveSlowScroll();
                passiveScrollDirectionIsDown = false;
            }

            upArrow.gameObject.SetActive(IsSelected && CanScroll(false));
            downArrow.gameObject.SetActive(IsSelected && CanScroll(true));
        }

        private void OnCardHovered()
        {
            // Refreshes the cache for wheel scrolling and stops the passive scroll so the user's
            // input takes over.
            RefreshContentRectsHeight();
            StopPassiveSlowScroll();
        }

        private void OnCardUnhovered()
        {

        }

        /// <summary>
        /// Returns true only when the card is not selected, its content overflows, and the card is
        /// not the one currently being dragged; it rebuilds the cache on every call.
        /// </summary>
        private bool ShouldPassiveScroll()
        {
            if(IsSelected)
            {
                return false;
            }
            RefreshContentRectsHeight();
            if (!IsContentOverflowing())
            {
                return false;
            }
            if(DragDropManager.Instance.CurrentHeldCardDragger == cardDragger)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs a child rect with its height at refresh time; only rectTransform is read back.
        /// </summary>
        private struct ContentRect
        {
            public RectTransform rectTransform;
            public float height;

            public ContentRect(RectTransform rectTransform, float height)
            {
                this.rectTransform = rectTransform;
                this.height = height;
            }
        }

        private void RefreshContentRectsHeight()
        {
            contentRectsHeight.Clear();
            List<RectTransform> contentRects = GetContentRects();

            // Children shorter than five units are skipped, except the first, so any non-empty
            // list leaves at least one entry. Heights [40, 0, 30] keep entries 0 and 2.
            float minimumHeight = 5.0f;
            for (int i = 0; i < contentRects.Count; i++)
            {
                if (contentRects[i].rect.height < minimumHeight && i > 0)
                {
                    continue;
                }
                contentRectsHeight.Add(new ContentRect(contentRects[i], contentRects[i].rect.height));
            }
        }

        private List<RectTransform> GetContentRects()
        {
            List<RectTransform> rectTransforms = new List<RectTransform>();
            // One entry per direct child, in sibling order.
            for(int i = 0; i < contentListParent.childCount; i++)
            {
                rectTransforms.Add(contentListParent.GetChild(i).GetComponent<RectTransform>());
            }
            return rectTransforms;
        }

        private void Scroll(bool down = true)
        {
            RefreshContentRectsHeight();
            // The cache is refreshed first so CanScroll(true) checks the current last child.
            if (!CanScroll(down))
            {
                return;
            }

            if(!down)
            contentIndex--;

            float scrollAmount = this.scrollAmount * (down ? 1 : -1);
            ApplyScrollAnimation(scrollAmount);

            if (down)
            contentIndex++;
        }

        private void ApplyScrollAnimation(float scrollAmount)
        {
            // A blendable move adds to, rather than overrides, other move tweens running on the
            // same transform.
            scrollTween = contentListParentRectTransform.DOBlendableLocalMoveBy(new Vector3(0, scrollAmount, 0), scrollDuration).SetEase(scrollEase, overshoot);
        }

        private void PlayPassiveSlowScroll()
        {
            float scrollAmount = this.scrollAmount * (passiveScrollDirectionIsDown ? 1 : -1);
            // Moves one scrollAmount over five seconds at constant speed. OnComplete starts the
            // next cycle, reading passiveScrollDirectionIsDown again, so the motion continues
            // until the tween is killed or the object becomes inactive.
            passiveScrollTween = contentListParentRectTransform.DOBlendableLocalMoveBy(new Vector3(0, scrollAmount, 0), 5f)
                .SetEase(Ease.Linear).OnComplete(() =>
                {
                    if (!gameObject.activeInHierarchy) return;
                    PlayPassiveSlowScroll();
                });
        }

        private void StopPassiveSlowScroll()
        {
            // The null check covers the case where no passive scroll has been created yet.
            passiveScrollTween?.Kill();
        }

        /// <summary>
        /// Only records the target; Update performs the movement over later frames.
        /// </summary>
        public async void ScrollTowards(RectTransform attackToScrollTo)
        {
            tryToScrollTowardsSpecificElement = true;
            elementToScrollTowards = attackToScrollTo;
        }

        /// <summary>
        /// Down is allowed while the last cached child is not yet visible, and up is allowed while
        /// the parent sits above its starting local y.
        /// </summary>
        private bool CanScroll(bool down)
        {
            if (down)
            {
                if (!IsLastElementVisible())
                {
                    return true;
                }
            }
            else
            {
                if (contentListParentRectTransform.localPosition.y > initialParentLocalYPosition)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsScrollTooHigh()
        {
            return contentListParentRectTransform.localPosition.y < initialParentLocalYPosition;
        }

        private bool IsScrollTooLow()
        {
            try
            {
                // The last entry's bottom is taken as its position minus half its height and
                // compared with the up arrow's world y. An empty cache indexes at -1, and the
                // throw is caught as false.
                RectTransform lastElement = contentRectsHeight[contentRectsHeight.Count - 1].rectTransform;
                Vector3 lastElementPosition = lastElement.position;
                lastElementPosition.y -= lastElement.rect.height / 2;
                if (lastElement != null)
                {
                    return lastElementPosition.y > upArrow.position.y;
                }
            } catch { return false; }
            return false;
        }

        private bool IsElementVisible(RectTransform element)
        {
            RefreshContentRectsHeight();
            RectTransform scrollRectParent = contentListParent.parent.GetComponent<RectTransform>();
            Vector3[] parentCorners = new Vector3[4];
            scrollRectParent.GetWorldCorners(parentCorners);
            // GetWorldCorners fills bottom-left first, so index 0 gives the bottom edge; the 0.1
            // tolerance lets a child resting exactly on the bottom count as visible.
            float lowerBoundsTreshold = parentCorners[0].y - 0.1f;

            Vector3[] elementCorners = new Vector3[4];
            element.GetWorldCorners(elementCorners);

            // Only the bottom edge is tested, so this means the child's lower edge is above the
            // viewport's lower edge.
            if (elementCorners[0].y > lowerBoundsTreshold)
            {
                return true;
            }
            return false;
        }

        private bool IsLastElementVisible()
        {
            // An empty cache returns false, which makes CanScroll(true) return true.
            if(contentRectsHeight.Count == 0)
            {
                return false;
            }
            RectTransform lastElement = contentRectsHeight[contentRectsHeight.Count - 1].rectTransform;
            return lastElement != null && IsElementVisible(lastElement);
        }

        public bool IsContentOverflowing()
        {
            // Sums every child, including those the cache skips, and compares the total with the
            // parent's parent height. Three children of 100 in a 250 viewport give 300 > 250, so
            // it returns true.
            float totalHeight = 0.0f;
            for (int i = 0; i < contentListParent.childCount; i++)
            {
                totalHeight += contentListParent.GetChild(i).GetComponent<RectTransform>().rect.height;
            }
            float viewportHeight = contentListParent.parent.GetComponent<RectTransform>().rect.height;
            return totalHeight > viewportHeight;
        }

        private void OnDisable()
        {
            // Kills the looping arrow tweens so that re-enabling, which starts new ones in
            // OnEnable, does not stack them.
            upArrow.DOKill();
            downArrow.DOKill();
        }
    }
}
