/*
 * Shows a boss-rush interlude: an optional wave number in the first message, then one fight
 * button, after which the next boss in order is picked and the final boss battle starts. The rush
 * position is kept in the save under currentBossRushIndex and read fresh on every access.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;


public class AdditionalBossDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString fightChoiceMessage;
    private int CurrentBossRushIndex => SaveManager.GetValue("currentBossRushIndex", 0);

    public bool includeWaveNumber;
    public BiomeEncounterScriptableObject endlessBattle;

    protected override async UniTask PlayEventInternal()
    {
        if (includeWaveNumber)
        {
            // Shown 1-based, e.g. saved index 0 shows wave 1; this needs at least one message.
            EffectsAPI.SetLocalizedStringVariable(eventMessages[0], "number", (CurrentBossRushIndex + 1).ToString());
        }
        
        

        for (int i = 0; i < eventMessages.Count; i++)
        {
            await ShowText(eventMessages[i]);
        }

        DiaryChoice fight = new DiaryChoice(fightChoiceMessage);
        await RequestPlayerChoice(fight);
        // Marks the fight button as chosen, since no later text would do it.
        BlockLatestButtonChoices();
        StartBattle();
    }

    private void StartBattle()
    {
        if (GameModeManager.CurrentRules.bossMode == GameRules.BossMode.AllSequential)
        {
            // With three bosses, indexes 0 and 1 advance to boss 1 or 2; at index 2 the rush is
            // over and no battle starts.
            if (CurrentBossRushIndex >= ConstantsManager.BossDataIndex.GetBossesInOrder().Count - 1)
            {
                // End boss rush
                Debug.Log("FINISHED BOSS RUSH");
                return;
            }
            // The index is saved before the boss is read, so the boss at the new index is the one
            // fought.
            IncreaseBossRushIndex();
            BossSelectionMenu.SelectedBoss = ConstantsManager.BossDataIndex.GetBossesInOrder()[CurrentBossRushIndex];
            // Fight the boss
            DiaryProgressionManager.Instance.StartFinalBossBattle();

        }
    }

    private void IncreaseBossRushIndex()
    {
        int currentIndex = CurrentBossRushIndex;
        currentIndex++;
        SaveManager.SetValue("currentBossRushIndex", currentIndex);
    }
}
