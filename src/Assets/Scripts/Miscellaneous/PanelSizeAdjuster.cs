/*
 * Every 0.1 seconds of unscaled time, resizes this panel from its active direct children: height
 * becomes the sum of their heights and width the largest child width, each plus the margin. The
 * axes can be switched off separately.
 */
using UnityEngine;

public class PanelSizeAdjuster : MonoBehaviour
{
    public bool adjustHeight = true, adjustWidth = true;
    [SerializeField] private float margin = 10;

    private RectTransform panel;
    
    private float refreshCounter;

    private void Start()
    {
        Initialize();
    }

    private void Initialize() {
        panel = GetComponent<RectTransform>();
    }

    private void Update()
    {
        // Unscaled time keeps resizing running while the game is paused.
        refreshCounter += Time.unscaledDeltaTime;
        if(refreshCounter >= 0.1f) {
            RefreshPanelSize();
            refreshCounter = 0;
        }

    }

    /// <summary>
    /// Initializes the panel first if called before Start. For active children 40 and 60 high, 100
    /// and 150 wide, and margin 10, the panel becomes 160 × 110. Inactive children are ignored.
    /// </summary>
    public void RefreshPanelSize() {
        
        if(panel == null) {
            Initialize();
        }
        var baseSize = panel.sizeDelta;
        float sumHeight = 0;
        float maxWidth = 0;

        foreach(Transform child in transform) {
            if(child.gameObject.activeSelf) {
                RectTransform childRectTransform = child.GetComponent<RectTransform>();
                sumHeight += childRectTransform.sizeDelta.y;
                if(childRectTransform.sizeDelta.x > maxWidth) {
                    maxWidth = childRectTransform.sizeDelta.x;
                }
            }
        }

        if(adjustHeight)
            baseSize.y = sumHeight + margin;
        if(adjustWidth)
            baseSize.x = maxWidth + margin;

        panel.sizeDelta = baseSize;
    }
}
