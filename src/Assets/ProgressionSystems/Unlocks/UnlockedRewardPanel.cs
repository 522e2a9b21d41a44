/*
 * Shows a reward popup for three kinds of unlock: a text box for victories and game modes, a
 * single card that is revealed, or a row of boss portraits with the unlocked one marked by a lock
 * effect. Each public entry sets the localized title and chooses which section is visible. It then
 * calls ShowPanel to play sounds and fade in, plays a short effect sequence, and finally scales in
 * the continue button. The lock effect is shared: a boss unlock moves it onto a portrait, and the
 * text and card paths move it back with ResetLock. IsMenuOpen follows visibility from ShowPanel
 * until HidePanel.
 */
using DG.Tweening;
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.VFX;

public class UnlockedRewardPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject mainPanel;
    private CanvasGroup mainCanvasGroup;

    [SerializeField]
    GameObject continueButton;

    [Header("Title")]
    [SerializeField]
    TextMeshProUGUI mainTitle;

    [Header("Text Box")]
    [SerializeField]
    GameObject textBox;

    [SerializeField]
    VisualEffect godRaysVfx;

    [SerializeField]
    TextMeshProUGUI textBoxTitle;

    [SerializeField]
    TextMeshProUGUI textBoxContent;

    [SerializeField]
    CanvasGroup textBoxContentCanvasGroup;

    [Header("Card Menu")]
    [SerializeField]
    CardSelectionMenu cardSelectionMenu;
    [SerializeField]
    RectTransform lockVfx;

    [Header("Boss selection menu")]
    [SerializeField]
    GameObject bossUnlockSection;
    [SerializeField]
    RectTransform bossSelectorParent;
    [SerializeField]
    GameObject bossSelectorPrefab;
    [SerializeField]
    GameObject bossConnectorPrefab;

    [Header("Titles")]
    [SerializeField]
    LocalizedString gameModeUnlockTitle;
    [SerializeField]
    LocalizedString victoryUnlockTitle;
    [SerializeField]
    LocalizedString cardUnlockTitle;
    [SerializeField]
    LocalizedString bossUnlockTitle;

    /// <summary>
    /// These default to one until Start records the scene values. ShowContinueButton scales back to
    /// the button's x value, and ResetLock restores the lock's scale.
    /// </summary>
    Vector3 initialButtonScale = Vector3.one;
    Vector3 initialLockScale = Vector3.one;

    public static UnlockedRewardPanel Instance { get; private set; }

    /// <summary>
    /// Becomes true at the start of ShowPanel and stays true while the continue button is showing,
    /// until HidePanel clears it.
    /// </summary>
    public bool IsMenuOpen { get; private set; } = false;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        mainCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
        initialButtonScale = continueButton.transform.localScale;
        initialLockScale = lockVfx.localScale;
    }

    public async Task ShowVictoryUnlock(string title, string content)
    {
        SetTitleText(victoryUnlockTitle);
        await ShowTextUnlock(title, content);
    }

    public async Task ShowGameModeUnlock(GameModeScriptableObject gameMode)
    {
        SetTitleText(gameModeUnlockTitle);
        await ShowTextUnlock(gameMode.gameModeName.GetLocalizedString(), gameMode.description.GetLocalizedString());
    }

    async Task ShowTextUnlock(string title, string content)
    {
        textBoxTitle.text = title;
        textBoxContent.text = content;

        textBox.SetActive(true);
        bossUnlockSection.SetActive(false);
        // The content starts at 0.01 alpha, and the effect sequence below fades it to 1 once the
        // panel has appeared.
        textBoxContentCanvasGroup.alpha = 0.01f;

        // Puts the lock effect back under the main panel at its original scale, in case an earlier
        // boss unlock left it on a portrait.
        ResetLock();

        await ShowPanel();

        // Play effects
        Sequence sequence = DOTween.Sequence();
        // Append chains the delays, so the god rays play at 0.1s and the shake at 0.3s. Join
        // starts the fade with the second delay at 0.1s, and its own 0.2s delay makes it run from
        // 0.3s to 0.8s.
        sequence.Append(DOVirtual.DelayedCall(0.1f, () => godRaysVfx.Play()));
        sequence.Append(DOVirtual.DelayedCall(0.2f, () => CameraShaker.Instance.BigShake()));
        sequence.Join(textBoxContentCanvasGroup.DOFade(1, 0.5f).SetDelay(0.2f).SetEase(Ease.Linear));

        await sequence.AsyncWaitForCompletion();

        await ShowContinueButton();
    }

    public async Task ShowCardUnlock(CreatureScriptableObject card)
    {
        SetTitleText(cardUnlockTitle);

        RightClickPanel.Instance.PanelCanvas.sortingOrder = 11;
        textBox.SetActive(false);
        bossUnlockSection.SetActive(false);
        ResetLock();

        // Create card
        CreatureInstance creature = new CreatureInstance(card, null);

        // Display card and hide it
        cardSelectionMenu.AskForCardSelection<CreatureInstance>(new List<CreatureInstance>() { creature }, new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 0,
            allowCancel = false,
            onlyAllowNavigationWithinParentCanvas = false,
        });

        // The displayer for this creature is fetched from the menu and its illustration is tinted
        // black, so the sequence below can reveal it by tweening to white.
        CreatureCardDisplayer displayer = cardSelectionMenu.GetCardDisplayer(creature) as CreatureCardDisplayer;
        displayer.illustrationDisplayer.illustrationImage.color = Color.black;

        await ShowPanel();

        // Play effects
        Sequence sequence = DOTween.Sequence();
        sequence.Append(DOVirtual.DelayedCall(0.1f, () => godRaysVfx.Play()));
        // Timing matches the text unlock: god rays at 0.1s, then the camera shake and card shake
        // at 0.3s. The joined colour tween runs from 0.3s to 0.5s.
        sequence.Append(DOVirtual.DelayedCall(0.2f, () => 
        {
            CameraShaker.Instance.BigShake();
            displayer.CardAnimator.ShakeCard();
        }));
        sequence.Join(displayer.illustrationDisplayer.illustrationImage.DOColor(Color.white, 0.2f).SetDelay(0.2f).SetEase(Ease.Linear));

        await sequence.AsyncWaitForCompletion();
        
        // Show continue button
        await ShowContinueButton();
    }

    /// <summary>
    /// Bosses are laid out in list order as portraits, with a connector between each pair of
    /// neighbours. bossToUnlock is matched against each entry with ==.
    /// </summary>
    public async Task ShowBossUnlock(List<BossDataScriptableObject> bosses, BossDataScriptableObject bossToUnlock)
    {
        SetTitleText(bossUnlockTitle);
        textBox.SetActive(false);

        // Clear boss selector
        foreach (Transform transform in bossSelectorParent)
            Destroy(transform.gameObject);

        // Fill boss selector
        for (int i = 0; i < bosses.Count; i++)
        {
            BossDataScriptableObject boss = bosses[i];

            BossPortraitSelectionButton button = CreateBossSelector(boss);
            if (boss == bossToUnlock)
            {
                // The lock effect is moved under the matching portrait, centred, and scaled to 300
                // so it covers that button. If no boss matches, the lock stays wherever it was
                // before.
                lockVfx.transform.parent = button.transform;
                lockVfx.anchoredPosition = Vector2.zero;
                lockVfx.localScale = new Vector3(300f, 300f, 300f);
            }

            // Connectors go only between portraits. For 3 bosses, i = 0 and i = 1 add one each,
            // giving portrait, connector, portrait, connector, portrait. A connector turns grey
            // when the next boss's status is CanBeUnlocked, and plain gray is the fallback if the
            // hex string fails to parse.
            if(i != bosses.Count - 1)
            {
                GameObject connector = Instantiate(bossConnectorPrefab, bossSelectorParent);
                if(BossSelectionMenu.GetUnlockableStatus(bosses[i+1]) == BossSelectionMenu.BossUnlockableStatus.CanBeUnlocked)
                {
                    Color color;
                    connector.GetComponent<Image>().color = ColorUtility.TryParseHtmlString("#656565", out color) ?color : Color.gray;
                }
            }
        }

        bossUnlockSection.SetActive(true);

        await ShowPanel();

        // Play effects
        await DOVirtual.DelayedCall(0.2f, () => CameraShaker.Instance.BigShake()).AsyncWaitForCompletion();

        await ShowContinueButton();
    }

    void ResetLock()
    {
        lockVfx.transform.parent = mainPanel.transform;
        lockVfx.anchoredPosition = Vector2.zero;
        lockVfx.localScale = initialLockScale;
    }
    void SetTitleText(LocalizedString localizedString)
    {
        mainTitle.text = localizedString.GetLocalizedString();
    }
    /// <summary>
    /// DOScale with a single float sets all three axes to the initial x scale and uses an overshoot
    /// ease over 1s. Focus is given to the button only when input is not the mouse.
    /// </summary>
    async Task ShowContinueButton()
    {
        continueButton.SetActive(true);
        await continueButton.transform.DOScale(initialButtonScale.x, 1f).From(0).SetEase(Ease.OutBack).AsyncWaitForCompletion();

        if (!InputManager.Instance.IsUsingMouse)
        {
            continueButton.GetComponentInChildren<Button>().Select();
        }
    }

    /// <summary>
    /// Each flow calls this first. It hides the continue button so it appears only after that
    /// flow's effects, plays two sounds, and fades the main canvas group from 0 to 1 over 0.35s.
    /// </summary>
    async Task ShowPanel()
    {
        IsMenuOpen = true;
        mainPanel.SetActive(true);
        continueButton.SetActive(false);

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.unlockLockBreak);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.tamingSuccess);

        await mainCanvasGroup.DOFade(1, 0.35f).From(0).SetEase(Ease.Linear).AsyncWaitForCompletion();
    }

    /// <summary>
    /// Also force-cancels the card selection menu if it is open, because ShowCardUnlock opens that
    /// menu and never closes it.
    /// </summary>
    public void HidePanel()
    {
        mainPanel.SetActive(false);
        if (cardSelectionMenu.IsMenuOpen)
            cardSelectionMenu.ForceCancelSelection();

        IsMenuOpen = false;
    }

    #region Boss unlock
    /// <summary>
    /// Instantiates a portrait under the selector parent and sets its canvas sorting order to 12.
    /// It shows the boss with its current unlockable status and turns off button navigation, so
    /// focus cannot move onto the portraits.
    /// </summary>
    BossPortraitSelectionButton CreateBossSelector(BossDataScriptableObject boss)
    {
        GameObject selectorGameObject = Instantiate(bossSelectorPrefab, bossSelectorParent);
        BossPortraitSelectionButton selector = selectorGameObject.GetComponentInChildren<BossPortraitSelectionButton>();
        Canvas selectorCanvas = selectorGameObject.GetComponent<Canvas>();

        selectorCanvas.sortingOrder = 12;
        selector.SetBoss(boss, BossSelectionMenu.GetUnlockableStatus(boss));
        selector.button.navigation = new Navigation() { mode = Navigation.Mode.None };

        return selector;
    }
    #endregion
}
