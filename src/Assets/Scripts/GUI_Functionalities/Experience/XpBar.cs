/*
 * Shows the player's level, XP counter and two fill images (current and predicted), and animates
 * them when XP is gained. RefreshXpBarData stores a snapshot in the displayed fields and sets both
 * fills. PlayBarIncreaseAnimation then tweens from that snapshot, so it must be called after a
 * refresh. OnLevelUp walks the bosses, cards and game modes unlocked at the new level, showing
 * each in the reward panel and waiting for it to close before the next. In the editor, pressing K
 * grants 623 XP through XpManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class XpBar : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI currentLevelText;
    [SerializeField] private TextMeshProUGUI nextLevelText;
    [SerializeField] private TextMeshProUGUI numberOfUnlocksLeftText;
    [SerializeField] private TextMeshProUGUI xpGainedText;
    [SerializeField] private TextMeshProUGUI xpCounterText;
    [SerializeField] private Image xpBarFill;
    [SerializeField] private Image xpBarPredictedFill;
    [SerializeField] private LocalizedString unlocksLeftString;
    [SerializeField] private LocalizedString xpGainedString;

    private int displayedCurrentXp;
    private int displayedXpGained;
    private int displayedRequiredXpToLevelUp;

    private async Task Update()
    {
        if (Input.GetKeyDown(KeyCode.K) && Application.isEditor)
        {
            await XpManager.GainXp(623, this);
        }
    }

    public void RefreshXpBarData(int currentLevel, int numberOfUnlocksLeft, int xpGained, int currentXp, int xpRequiredToLevelUp)
    {
        currentLevelText.text = currentLevel.ToString();
        nextLevelText.text = (currentLevel + 1).ToString();

        // Both fills are fractions of the level's requirement clamped to 0..1, e.g. current 200,
        // gained 100, required 250 gives 0.8 and 1.2 clamped to 1.
        float currentXpFill = Mathf.Clamp01((float)currentXp / xpRequiredToLevelUp);
        float predictedXpFill = Mathf.Clamp01((float)(currentXp + xpGained) / xpRequiredToLevelUp);

        EffectsAPI.SetLocalizedStringVariable(unlocksLeftString, "unlocks", numberOfUnlocksLeft.ToString());
        numberOfUnlocksLeftText.text = unlocksLeftString.GetLocalizedString();

        EffectsAPI.SetLocalizedStringVariable(xpGainedString, "xp", xpGained.ToString());
        xpGainedText.text = xpGainedString.GetLocalizedString();
        // The gain label is hidden when the gain is zero or negative, though its text is still
        // updated.
        xpGainedText.gameObject.SetActive(xpGained > 0);

        xpBarFill.fillAmount = currentXpFill;
        xpBarPredictedFill.fillAmount = predictedXpFill;

        // These fields are the source for the counter text and the start and cap of the next
        // increase animation.
        displayedCurrentXp = currentXp;
        displayedXpGained = xpGained;
        displayedRequiredXpToLevelUp = xpRequiredToLevelUp;
        RefreshXpCounterText();
    }

    public async Task PlayBarIncreaseAnimation()
    {
        float animDuration = 1f;
        // The counter tween is not awaited and runs for the same second as the fill tween. Its
        // target is capped at the requirement, so 200 + 100 against 250 stops at 250.
        DOTween.To(() => displayedCurrentXp, x => {displayedCurrentXp = x; RefreshXpCounterText();}, Mathf.Clamp(displayedCurrentXp + displayedXpGained, 0, displayedRequiredXpToLevelUp), animDuration);
        // The bar animates toward the predicted fill set by the last refresh. Only this tween is
        // awaited.
        await xpBarFill.DOFillAmount(xpBarPredictedFill.fillAmount, animDuration).SetEase(Ease.OutQuart).AsyncWaitForCompletion();
    }

    private void RefreshXpCounterText()
    {
        xpCounterText.text = $"{displayedCurrentXp} / {displayedRequiredXpToLevelUp}";
    }

    /// <summary>
    /// Triggered when leveling up, pausing the progression exploring while showing unlocked content.
    /// </summary>
    public async Task OnLevelUp(int newLevel)
    {
        Debug.Log($"Level up to {newLevel}!");
        
        // Unlock categories are shown in a fixed order, each finishing completely before the next
        // starts.
        await ShowUnlockedBosses(newLevel);
        await ShowUnlockedCards(newLevel);
        await ShowUnlockedGameModes(newLevel);
        
        await Task.CompletedTask;
    }

    private async Task ShowUnlockedBosses(int newLevel)
    {
        foreach (var boss in ConstantsManager.BossDataIndex.GetBossesInOrder())
        {
            if (boss.levelUnlock == newLevel)
            {
                // The full ordered boss list is passed along with the boss that was unlocked.
                await UnlockedRewardPanel.Instance.ShowBossUnlock(ConstantsManager.BossDataIndex.GetBossesInOrder(), boss);
                // Each unlock waits until the panel closes, so only one reward is on screen at a
                // time.
                await UniTask.WaitUntil(() => !UnlockedRewardPanel.Instance.IsMenuOpen);
            }
        }   
    }

    private async Task ShowUnlockedCards(int newLevel)
    {
        // Only cards flagged as unlockable by level-up and matching exactly the new level are
        // shown.
        IEnumerable<CreatureScriptableObject> cards =
            ConstantsManager.CreatureIndex.objectList.Values.Where(x => x.IsUnlockableAfterLevelUp && x.LevelToUnlock == newLevel);
        foreach (CreatureScriptableObject card in cards)
        {
            await UnlockedRewardPanel.Instance.ShowCardUnlock(card);
            await UniTask.WaitUntil(() => !UnlockedRewardPanel.Instance.IsMenuOpen);
        }
    }

    private async Task ShowUnlockedGameModes(int newLevel)
    {
        IEnumerable<GameModeScriptableObject> gameModes =
            ConstantsManager.GameModeIndex.objectList.Values.Where(x => x.levelUnlock == newLevel);
        foreach (GameModeScriptableObject mode in gameModes)
        {
            await UnlockedRewardPanel.Instance.ShowGameModeUnlock(mode);
            await UniTask.WaitUntil(() => !UnlockedRewardPanel.Instance.IsMenuOpen);
        }   
    }
}
