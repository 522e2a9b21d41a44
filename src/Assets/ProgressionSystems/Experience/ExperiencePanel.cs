/*
 * Fills the experience bar with the current level, the unlocks left at that level, the pending xp
 * gain, the current xp and the xp needed to level up, then fades the panel in from fully
 * transparent over 0.35 seconds. Hiding it only deactivates the panel object.
 */
using DG.Tweening;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UnityEngine;

public class ExperiencePanel : MonoBehaviour
{
    [SerializeField]
    private GameObject mainPanel;

    [SerializeField]
    private XpBar xpBar;
    public XpBar XpBar { get { return xpBar; } }

    CanvasGroup mainCanvasGroup;

    /// <summary>
    /// Set in Awake and overwritten by each panel that awakes, so callers reach the last one
    /// without holding a reference.
    /// </summary>
    public static ExperiencePanel Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        mainCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
    }

    public async Task ShowPanel(int xpToGain = 0)
    {
        mainPanel.SetActive(true);

        xpBar.RefreshXpBarData(XpManager.CurrentLevel, XpManager.GetNumberOfUnlocksLeft(XpManager.CurrentLevel),
            xpToGain, XpManager.CurrentExperience, XpManager.GetXpRequiredToLevelUp(XpManager.CurrentLevel));

        await mainCanvasGroup.DOFade(1, 0.35f).From(0).SetEase(Ease.Linear).AsyncWaitForCompletion();
    }

    public void HidePanel()
    {
        mainPanel.SetActive(false);
    }
}
