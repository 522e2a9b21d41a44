/*
 * Shows a group of token icons in a horizontal row, plus at most one turn-timer icon.
 * DisplayTokenInstance is the entry point. It creates an icon for each new TokenInstance and
 * updates its amount. It then shows or removes the shared timer depending on whether that token
 * has a finite duration. Finally it switches the panel sprite and resizes the panel.
 * RefreshTokenDisplay replays the last shown token. AppearTokenDisplay and HideTokenDisplay
 * animate the whole group, and HideTokenDisplay destroys it afterwards.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TokenGrouperDisplay : MonoBehaviour
{
    [SerializeField] RectTransform tokenGrouperPanel;
    [SerializeField] RectTransform tokenPrefab;
    [SerializeField] RectTransform timerPrefab;
    [SerializeField] RectTransform tokenHorizontalParent;

    /// <summary>
    /// Width given to each child of tokenHorizontalParent, with margin added once for the whole
    /// panel.
    /// </summary>
    [SerializeField] float tokenWidth = 100f;
    [SerializeField] float margin = 10f;

    /// <summary>
    /// The single timer icon for the group. It is null while the displayed token has infinite
    /// duration.
    /// </summary>
    RectTransform spawnedTimer;
    /// <summary>
    /// The last token passed to DisplayTokenInstance, which RefreshTokenDisplay redraws.
    /// </summary>
    TokenInstance displayedToken = null;
    /// <summary>
    /// Keyed by the TokenInstance itself, so passing the same instance again reuses its icon
    /// instead of spawning a second one.
    /// </summary>
    Dictionary<TokenInstance, RectTransform> spawnedTokens = new();

    [SerializeField] Image tokenGrouperPanelImage;
    [SerializeField] Sprite regularTokenGrouperPanelSprite;
    [SerializeField] Sprite situationalTokenGrouperPanelSprite;

    public void RefreshPanelSize()
    {
        int numberOfTokens = tokenHorizontalParent.childCount;
        // Counts every child, timer included. For example, one token plus the timer gives 100 * 2
        // + 10 = 210.
        float panelWidth = this.tokenWidth * numberOfTokens + this.margin;

        tokenGrouperPanel.sizeDelta = new Vector2(panelWidth, tokenGrouperPanel.sizeDelta.y);
        // The root RectTransform is resized too, so the layout that holds this group sees the new
        // width.
        GetComponent<RectTransform>().sizeDelta = new Vector2(panelWidth, GetComponent<RectTransform>().sizeDelta.y);
    }

    public void RefreshTokenDisplay()
    {
        if (displayedToken != null)
        {
            DisplayTokenInstance(displayedToken);
        }
    }

    public async void AppearTokenDisplay()
    {
        // Gives a quick 10% scale punch over 0.2 seconds to draw attention when the group appears.
        await transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 10, 1f).AsyncWaitForCompletion();
    }

    public async void HideTokenDisplay()
    {
        await GetComponent<CanvasGroup>().DOFade(0f, 0.2f).AsyncWaitForCompletion();

        // The fade is awaited, so the object may already have been destroyed by then; this check
        // skips a second Destroy.
        if (this != null && gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public void DisplayTokenInstance(TokenInstance tokenInstance)
    {
        // Stored before anything else, because later steps such as the sprite lookup and the panel
        // appearance read displayedToken.
        displayedToken = tokenInstance;

        // Instanciar un nuevo token si no está en la lista de tokens existentes
        if (!spawnedTokens.ContainsKey(tokenInstance))
        {
            RectTransform spawnedToken = InstantiateTokenIcon(tokenInstance);
            spawnedTokens.Add(tokenInstance, spawnedToken);
        }

        // Actualizar el contador del token y el temporizador, si es necesario
        UpdateTokenCounter(tokenInstance);

        // The timer shows the turns left of the most recently displayed token only, not one per
        // token.
        if (!tokenInstance.HasInfiniteDuration)
        {
            // Instanciar el temporizador solo si el token tiene duración finita
            if (spawnedTimer == null)
            {
                spawnedTimer = InstantiateTimerIcon(tokenInstance);
            }
            UpdateTimerCounter(tokenInstance);
        }
        else if (spawnedTimer != null)
        {
            // Destruir el temporizador si el token tiene duración infinita
            Destroy(spawnedTimer.gameObject);
            spawnedTimer = null;
        }

        // The sprite is reassigned on every call, so an icon change on an existing instance is
        // picked up.
        spawnedTokens[displayedToken].GetComponent<Image>().sprite = tokenInstance.Icon;

        UpdateTokenPanelAppearance();
        // Resizing runs last so the count includes any icon or timer just added. A timer destroyed
        // in the same call may still be counted, because Unity destroys objects at the end of the
        // frame.
        RefreshPanelSize();
    }

    void UpdateTokenPanelAppearance()
    {
        tokenGrouperPanelImage.sprite = displayedToken.IsSituational ? situationalTokenGrouperPanelSprite : regularTokenGrouperPanelSprite;
    }


    RectTransform InstantiateTokenIcon(TokenInstance tokenInstance)
    {
        RectTransform tokenInstance1 = Instantiate(tokenPrefab, tokenHorizontalParent);
        tokenInstance1.GetComponent<Image>().sprite = tokenInstance.Icon;

        return tokenInstance1;
    }

    RectTransform InstantiateTimerIcon(TokenInstance tokenInstance)
    {
        RectTransform spawnedTimer = Instantiate(timerPrefab, tokenHorizontalParent);
        // DisplayTokenInstance overwrites this text with NumberOfTurnsLeft straight after
        // spawning.
        spawnedTimer.GetComponentInChildren<TextMeshProUGUI>().text = tokenInstance.Amount.ToString();
        return spawnedTimer;
    }

    void UpdateTokenCounter(TokenInstance tokenInstance)
    {
        if (spawnedTokens.ContainsKey(tokenInstance))
        {
            RectTransform spawnedToken = spawnedTokens[tokenInstance];
            TextMeshProUGUI amountContainer = spawnedToken.GetComponentInChildren<TextMeshProUGUI>();

            // An amount of 1 or less shows no number. An amount of 3 shows "3".
            string textToDisplay = tokenInstance.Amount > 1 ? tokenInstance.Amount.ToString() : "";

            // The shake and the text write happen only when the shown text actually changes, so
            // repeated refreshes don't animate.
            if (amountContainer.text != textToDisplay)
            {
                // SetUpdate(true) lets the shake run while Time.timeScale is 0.
                spawnedToken.DOShakeScale(0.2f, 0.1f, 10, 90, false)
                    .SetUpdate(true)
                    .SetEase(Ease.OutBounce);

                amountContainer.text = textToDisplay;
            }
        }
    }

    void UpdateTimerCounter(TokenInstance tokenInstance)
    {
        if (spawnedTimer != null)
        {
            TextMeshProUGUI amountContainer = spawnedTimer.GetComponentInChildren<TextMeshProUGUI>();
            string textToDisplay = tokenInstance.NumberOfTurnsLeft.ToString();

            if (amountContainer.text != textToDisplay)
            {
                spawnedTimer.DOShakeScale(0.2f, 0.1f, 10, 90, false)
                    .SetUpdate(true)
                    .SetEase(Ease.OutBounce);

                amountContainer.text = textToDisplay;
            }
        }
    }
}
