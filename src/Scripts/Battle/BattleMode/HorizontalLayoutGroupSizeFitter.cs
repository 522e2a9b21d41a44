/*
 * Sets its own width to the padding plus the widths of the active children plus the spacing
 * between them; it runs only when AdjustSize is called.
 */
using UnityEngine;
using UnityEngine.UI;

// Fits the width of a horizontal layout group to its active children, its spacing and its padding
[RequireComponent(typeof(HorizontalLayoutGroup))]
public class HorizontalLayoutGroupSizeFitter : MonoBehaviour
{
    public void AdjustSize()
    {
        HorizontalLayoutGroup layoutGroup = GetComponent<HorizontalLayoutGroup>();
        float width = layoutGroup.padding.left + layoutGroup.padding.right;
        int count = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                width += child.GetComponent<RectTransform>().rect.width;
                count++;
            }
        }
        // Spacing counts gaps only: three active children add two spacings, and none add zero.
        width += layoutGroup.spacing * Mathf.Max(0, count - 1);
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Only the x of sizeDelta changes; the height is kept.
        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
    }
}
