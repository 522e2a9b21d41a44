/*
 * Fills an info panel from a generic Info, a keyword or a token, setting the title, the
 * description and an icon that is hidden when null. RefreshLayout then waits one frame and sizes
 * the panel image to the rendered description plus padding.
 */
using System;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.Localization;
using UnityEngine;
using UnityEngine.UI;

public class PanelInfoDisplayer : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] Image tokenIcon;
    [SerializeField] TextMeshProUGUI descriptionText;

    [SerializeField] Image panelImage;
    
    [SerializeField] LocalizedString situationalTokenDescription;

    public RectOffset padding;

    public void DisplayInfo(Info info)
    {
        titleText.text = info.title;
        descriptionText.text = info.description;
        tokenIcon.gameObject.SetActive(info.icon != null);
        tokenIcon.sprite = info.icon;
        RefreshLayout();
    }

    public void DisplayKeyword(KeywordScriptableObject keyword)
    {
        titleText.text = keyword.KeywordTitle.GetLocalizedString();
        try
        {
            // Capitalizes the first letter of the title. An empty title throws in Substring; the
            // error is caught and logged and the title is left as it was.
            titleText.text = titleText.text.Substring(0, 1).ToUpper() + titleText.text[1..];
        }
        catch (Exception e)
        {
            Debug.LogError($"Error capitalizing first letter of keyword title {e}");
        }
        descriptionText.text = keyword.KeywordDescription;
        tokenIcon.gameObject.SetActive(keyword.Icon != null);
        tokenIcon.sprite = keyword.Icon;
        RefreshLayout();
        ForceRefreshTextMeshes();
    }
 
    void ForceRefreshTextMeshes()
    {
        descriptionText.ForceMeshUpdate(true, true);
        titleText.ForceMeshUpdate(true, true);
    }

    public void DisplayToken(TokenInstance token)
    {
        titleText.text = token.TokenName;
        descriptionText.text = token.TokenDescription;
        if (token.Amount > 1)
        {
            // An amount of 3 turns "Name" into "Name (x3)". An amount of 1 adds nothing.
            titleText.text += $" (x{token.Amount})";
        }
        if (token.IsSituational)
        {
            titleText.text += ' ' + situationalTokenDescription.GetLocalizedString();
        }
        
        tokenIcon.gameObject.SetActive(token.Icon != null);
        tokenIcon.sprite = token.Icon;
        RefreshLayout();
        descriptionText.ForceMeshUpdate();
    }

    /// <summary>
    /// This is async void, so the resize happens a frame after the call returns. The null check
    /// covers the object being destroyed during that wait.
    /// </summary>
    public async void RefreshLayout()
    {
        await UniTask.DelayFrame(1, PlayerLoopTiming.TimeUpdate);

        try
        {
            if (descriptionText == null)
                return;

            Vector2 renderedValues = descriptionText.GetRenderedValues(true);
            // Width is the description rect width plus the horizontal padding, and height is the
            // rendered text height plus the vertical padding. With padding 10 on every side, width
            // 200 and text height 80, the result is 220 × 100.
            renderedValues.x = padding.left + padding.right + descriptionText.GetComponent<RectTransform>().sizeDelta.x;
            renderedValues.y += padding.top + padding.bottom;
            panelImage.rectTransform.sizeDelta = renderedValues;
            
        }
        catch (Exception e)
        {
            Debug.LogError($"Error refreshing token info layout {e}");
        }
    }

    public class Info
    {
        public string title;
        public string description;
        public Sprite icon;
    }
}
