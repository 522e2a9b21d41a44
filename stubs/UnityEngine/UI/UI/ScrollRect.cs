// Stand-in for UnityEngine.UI.ScrollRect: a plain stand-in, not Unity's code. The content's anchored position is the scroll
// offset within the stored rects (content minus the scroll rect's own); no layout, no inertia.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;

        public RectTransform content => m_Content;
        public bool horizontal => m_Horizontal;
        public bool vertical => m_Vertical;

        private Vector2 ScrollRange()
        {
            Rect view = GetComponent<RectTransform>().rect;
            Rect contentRect = m_Content.rect;
            return new Vector2(Mathf.Max(0f, contentRect.width - view.width), Mathf.Max(0f, contentRect.height - view.height));
        }

        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null)
                {
                    return Vector2.zero;
                }
                Vector2 range = ScrollRange();
                Vector2 position = m_Content.anchoredPosition;
                return new Vector2(range.x > 0f ? -position.x / range.x : 0f, range.y > 0f ? 1f - position.y / range.y : 0f);
            }
            set
            {
                if (m_Content != null)
                {
                    Vector2 range = ScrollRange();
                    SetContentAnchoredPosition(new Vector2(-Mathf.Clamp01(value.x) * range.x, (1f - Mathf.Clamp01(value.y)) * range.y));
                }
            }
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 range = ScrollRange();
            Vector2 current = m_Content.anchoredPosition;
            // The position is clamped hard, as Unity does only for Clamped movement; Unity's
            // default Elastic type lets the content overshoot and spring back.
            m_Content.anchoredPosition = new Vector2(m_Horizontal ? Mathf.Clamp(position.x, -range.x, 0f) : current.x,
                m_Vertical ? Mathf.Clamp(position.y, 0f, range.y) : current.y);
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive())
            {
                return;
            }
            Vector2 delta = new Vector2(eventData.scrollDelta.x, -eventData.scrollDelta.y);
            // Only the vertical-only case swaps the axes here, so a horizontal-only rect ignores
            // vertical scrolling, where Unity turns it into sideways movement.
            if (m_Vertical && !m_Horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                delta.y = delta.x;
            }
            SetContentAnchoredPosition(m_Content.anchoredPosition + delta);
        }
    }
}
