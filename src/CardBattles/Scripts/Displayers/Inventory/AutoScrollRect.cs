/*
 * Each frame it eases its ScrollRect's normalized position toward a target element. The target is
 * the override object if set, otherwise the UI selection while the mouse is not in use. The target
 * is traced up to the direct child of the content, and that child's index among its siblings
 * becomes the scroll fraction.
 */
using UnityEngine;
using UnityEngine.UI;

// Scrolls its scroll rect towards the selected element (playing with a controller), or towards the element it is told to
[RequireComponent(typeof(ScrollRect))]
public class AutoScrollRect : MonoBehaviour
{
    [SerializeField] private float scrollSpeed = 10f;
    public GameObject overrideSelectedGameObject;
    private ScrollRect scrollRect;

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    private void Update()
    {
        GameObject target = overrideSelectedGameObject;
        if (target == null && !InputManager.Instance.IsUsingMouse)
        {
            target = InputManager.Instance.CurrentSelectedUIElement;
        }
        Transform content = scrollRect.content;
        // Fewer than two children would make the divisor below zero.
        if (target == null || content == null || content.childCount < 2)
        {
            return;
        }

        Transform element = target.transform;
        // Climbs to the content's direct child; a target outside the content ends as null and is
        // ignored.
        while (element != null && element.parent != content)
        {
            element = element.parent;
        }
        if (element == null)
        {
            return;
        }

        // Example: 5 children, index 2 gives 2 / 4 = 0.5; vertically 1 - progress is used, so
        // index 0 maps to 1, the top.
        float progress = element.GetSiblingIndex() / (float)(content.childCount - 1);
        Vector2 position = scrollRect.normalizedPosition;
        Vector2 targetPosition = new Vector2(scrollRect.horizontal ? progress : position.x, scrollRect.vertical ? 1f - progress : position.y);
        // Uses unscaled time so scrolling still moves when the time scale is 0; the factor is
        // clamped to 1 to avoid overshooting on long frames.
        position = Vector2.Lerp(position, targetPosition, Mathf.Clamp01(scrollSpeed * Time.unscaledDeltaTime));
        scrollRect.normalizedPosition = position;
    }
}
