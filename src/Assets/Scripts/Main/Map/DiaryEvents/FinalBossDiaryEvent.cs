/*
 * Runs the diary step before the final boss. It shows opening messages and waits for a rest
 * choice, then heals every player creature. Next it shows text and a fight button, taken from the
 * selected boss when that boss supplies them and from this component's own fields otherwise. After
 * the fight choice it may show a one-time warning, then hands control to the progression manager
 * to start the battle. The static warning flag is shared by all instances and is cleared once
 * shown.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class FinalBossDiaryEvent : AbstractDiaryEventBehaviour
{
    public List<LocalizedString> messagesBeforeHeal = new();
    public List<LocalizedString> messagesAfterHeal = new();
    public LocalizedString restChoiceMessage;
    public LocalizedString fightChoiceMessage;
    /// <summary>
    /// Amount passed to EventAPI.Heal for every player creature after the rest choice.
    /// </summary>
    public int healAmount = 999;
    
    public LocalizedString trueFinalBossAppearWarning;
    public static bool ShowTrueFinalBossReplacedWarning = false;

    protected override async UniTask PlayEventInternal()
    {
        for (int i = 0; i < messagesBeforeHeal.Count; i++)
        {
            await ShowText(messagesBeforeHeal[i]);
        }

        var restChoice = new DiaryChoice(restChoiceMessage);
        await RequestPlayerChoice(restChoice);
        BlockLatestButtonChoices();
        HealPlayerCreatures();
        
        await ClearTextBlocks();

        // These are read before StartBattle runs, so in AllSequential mode the messages and fight
        // text come from whichever boss was selected before the sequential override.
        var entriesAfterHeal = GetAfterRestMessages();

        for (int i = 0; i < entriesAfterHeal.Count; i++)
        {
            await ShowText(entriesAfterHeal[i]);
        }

        await RequestPlayerChoice(new DiaryChoice(GetFightButtonText()));
        BlockLatestButtonChoices();
        // This static flag is set elsewhere and reset right after display, so the warning appears
        // once until something sets it again.
        if (ShowTrueFinalBossReplacedWarning)
        {
            await WindowManager.DisplayOkInformation(trueFinalBossAppearWarning);
            ShowTrueFinalBossReplacedWarning = false;
        }
        StartBattle();
    }

    private void HealPlayerCreatures()
    {
        foreach (var playerCreature in  EventAPI.GetPlayerCreatures())
        {
            EventAPI.Heal(playerCreature, healAmount);
        }
    }

    private void StartBattle ()
    {
        Debug.Log("Starting final boss battle");
        // In AllSequential mode the first boss in order is always chosen, replacing any earlier
        // selection.
        if (GameModeManager.CurrentRules.bossMode == GameRules.BossMode.AllSequential)
        {
            BossSelectionMenu.SelectedBoss = ConstantsManager.BossDataIndex.GetBossesInOrder()[0];
        }
        
        DiaryProgressionManager.Instance.StartFinalBossBattle();
    }

    private List<LocalizedString> GetAfterRestMessages()
    {
        // Boss-specific messages are used only when a boss is selected and its list is non-null
        // and non-empty; otherwise the serialized defaults are returned.
        if (BossSelectionMenu.SelectedBoss != null && BossSelectionMenu.SelectedBoss.diaryMessages != null && BossSelectionMenu.SelectedBoss.diaryMessages.Count > 0)
        {
            return BossSelectionMenu.SelectedBoss.diaryMessages;
        }

        return messagesAfterHeal;
    }

    private LocalizedString GetFightButtonText()
    {
        // Same rule as the messages: the boss's button text is used only when it is not empty.
        if (BossSelectionMenu.SelectedBoss != null && !BossSelectionMenu.SelectedBoss.diaryFightButton.IsEmpty)
        {
            return BossSelectionMenu.SelectedBoss.diaryFightButton;
        }

        return fightChoiceMessage;
    }

    
}
