/*
 * Abstract progress display that writes current/max into a counter label each frame and slides a
 * filled bar along an empty one, with subclasses supplying both numbers.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

public abstract class AbstractDiarySelector : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI selectorTitle;
    [SerializeField] private TextMeshProUGUI progressCounter;
    [SerializeField] private RectTransform emptyBar, filledBar;
    
    protected abstract int GetCurrentNumber();
    protected abstract int GetMaxNumber();
    
    void Start()
    {
        UpdateBar();
    }

    // Update is called once per frame
    void Update()
    {
        RefreshDisplay();
    }
    
    protected virtual void RefreshDisplay()
    {
        UpdateProgressCounter();
        UpdateBar();
    }
    
    private void UpdateProgressCounter()
    {
        progressCounter.text = $"{GetCurrentNumber()}/{GetMaxNumber()}";
    }
    
    private void UpdateBar()
    {
        // Example: 3 of 4 with a 200-unit empty bar puts the filled bar at x = 150. GetMaxNumber
        // must be nonzero for the position to be finite.
        float percentFilled = (float)GetCurrentNumber() / (float)GetMaxNumber();
        filledBar.anchoredPosition = new Vector2(emptyBar.rect.width * percentFilled, 0);
    }
    
}
