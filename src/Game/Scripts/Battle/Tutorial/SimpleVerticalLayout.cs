using UnityEngine;

// Stacks its active children from its top down, each frame (a light vertical layout; disable it to move them freely)
public class SimpleVerticalLayout : MonoBehaviour
{
    [SerializeField] private float paddingTop;
    [SerializeField] private float spacing;

    private void LateUpdate()
    {
        Rect rect = GetComponent<RectTransform>().rect;
        float y = rect.y + rect.height - paddingTop;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            RectTransform childRect = child.GetComponent<RectTransform>();
            float height = childRect.rect.height;
            childRect.anchoredPosition = new Vector2(childRect.anchoredPosition.x, y - height / 2f);
            y -= height + spacing;
        }
    }
}
