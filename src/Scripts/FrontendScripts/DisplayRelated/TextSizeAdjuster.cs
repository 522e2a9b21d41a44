/*
 * Resizes the RectTransform of a TextMeshPro text to fit its preferred size plus a margin. The
 * width can be capped, and either axis can be left alone. Update calls RefreshSize about ten times
 * a second, so the size follows text changes.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextSizeAdjuster : MonoBehaviour
{
    public bool adjustHeight = true;
    public bool adjustWidth = true;
    public bool useMaxWidth = false;
    public float maxWidth = 100;
    [SerializeField] float margin = 10;

    TextMeshProUGUI textComponent;
    float refreshCounter;

    void Start()
    {
        Initialize();
    }

    void Initialize()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        // Unscaled time keeps the refresh running when the game is paused with timeScale 0.
        refreshCounter += Time.unscaledDeltaTime;
        if (refreshCounter >= 0.1f)
        {
            RefreshSize();
            refreshCounter = 0f;
        }
    }

    public void RefreshSize()
    {
        if (textComponent == null)
        {
            Initialize();
        }

        Vector2 newSize = textComponent.rectTransform.sizeDelta;
        float preferredWidth = textComponent.preferredWidth;
        float preferredHeight = textComponent.preferredHeight;

        if (adjustWidth)
        {
            // With a preferred width of 150 and a margin of 10, the width is 160. If useMaxWidth
            // is set with a maxWidth of 100, it drops to 100.
            newSize.x = preferredWidth + margin;
            newSize.x = useMaxWidth ? Mathf.Min(newSize.x, maxWidth) : newSize.x;
        }

        if (adjustHeight)
        {
            newSize.y = preferredHeight + margin;
        }

        textComponent.rectTransform.sizeDelta = newSize;
    }
}
