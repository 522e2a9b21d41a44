/*
 * Shows two one-time encounter-choice tutorials from Update, and saves each under its own global
 * key once its last message has been shown. Each frame the two Should methods are checked in
 * order. isShowingTutorialMessage is set before the first await, so later frames skip both checks
 * until the running sequence ends. The basic part walks through the enemies, items, event panel
 * and next button, hiding the fight button until near the end. It re-reads the holders after the
 * player leaves the first choice panel. The second part points at the backpack and deck buttons.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using DG.Tweening;
using Udar.SceneManager;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class EncounterChoiceTutorial : MonoBehaviour
{
    [SerializeField] private UnityEngine.RectTransform arrowBlackCover;
    [SerializeField] private UnityEngine.RectTransform deckButton;
    [SerializeField] private UnityEngine.RectTransform backpackButton;

    public List<UnityEngine.Localization.LocalizedString> messages = new();
    public List<UnityEngine.Localization.LocalizedString> part2Messages = new();
    
    /// <summary>
    /// Index into messages consumed by GetNextMessage; reset to 0 at the start of the basic
    /// tutorial.
    /// </summary>
    private int currentMessageIndex = 0;
    
    private const string HasSeenBasicEncounterChoiceTutorialKey = "HasSeenBasicEncounterChoiceTutorial";
    private const string HasSeenSecondPartEncounterChoiceTutorialKey = "HasSeenSecondPartEncounterChoiceTutorial";
    
    private bool isShowingTutorialMessage = false;
    
    /// <summary>
    /// As async void, each frame's Update returns at its first await and the rest continues later;
    /// when both conditions hold in one frame, the second part is checked only after the basic part
    /// finishes.
    /// </summary>
    private async void Update()
    {
        //Condition for the basic encounter choice tutorial
        if (ShouldShowBasicEncounterChoiceTutorial())
        {
            await ShowBasicEncounterChoiceTutorial();
        }
        
        if (ShouldShowSecondPartEncounterChoiceTutorial())
        {
            await ShowSecondPartEncounterChoiceTutorial();
        }
    }
    
    private bool ShouldShowBasicEncounterChoiceTutorial()
    {
        //Has already seen the tutorial
        if(SaveManager.GetGlobalValue<bool>(HasSeenBasicEncounterChoiceTutorialKey, false))
        {
            return false;
        }
        
        if(isShowingTutorialMessage)
        {
            return false;
        }
        
        //EncounterChoiceMenu is closed
        if(!EncounterChoiceMenu.Instance.IsMenuOpen)
        {
            return false;
        }
        
        if (!SaveManager.IsTutorialCompleted)
        {
            return false;
        }
        
        //Not in run yet
        if(RunManager.Instance.PlayerCreatures.Count <= 2)
        {
            // Requires more than two player creatures: with 2 the tutorial waits, with 3 it can
            // start.
            return false;
        }
        
        return true;
    }
    
    private bool ShouldShowSecondPartEncounterChoiceTutorial()
    {
        //Has already seen the tutorial
        if(SaveManager.GetGlobalValue<bool>(HasSeenSecondPartEncounterChoiceTutorialKey, false))
        {
            return false;
        }
        
        if(isShowingTutorialMessage)
        {
            return false;
        }
        
        //EncounterChoiceMenu is closed
        if(!EncounterChoiceMenu.Instance.IsMenuOpen)
        {
            return false;
        }
        
        //must see the other tutorials before this one
        if (DiaryProgressionManager.Instance.currentEncounterIndex < 1)
        {
            return false;
        }
        
        if (!SaveManager.IsTutorialCompleted)
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Consumes eight messages in order, so messages needs at least eight entries; with a shorter
    /// list GetNextMessage returns null and the call on it throws.
    /// </summary>
    private async UniTask ShowBasicEncounterChoiceTutorial()
    {
        isShowingTutorialMessage = true;
        currentMessageIndex = 0;
        
        //Hide fight button
        EncounterChoiceMenu.Instance.FightButton.SetActive(false);
        // The 1.2 s delay ignores time scale, so it elapses even while the game is paused.
        await UniTask.Delay(1200, true);
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Top);
        
        var battleChoiceMenuManager = FindFirstObjectByType<BattleChoiceMenuManager>();
        RectTransform enemyHolder = battleChoiceMenuManager.EnemiesHolder.GetComponent<RectTransform>();
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Bottom, enemyHolder);
        
        RectTransform itemsHolder = battleChoiceMenuManager.ItemsHolder.GetComponent<RectTransform>();
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Top, itemsHolder);
        
        RectTransform eventPanelHolder = battleChoiceMenuManager.EventPanelHolder;
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Left, eventPanelHolder);
        
        RectTransform nextButtonRect = EncounterChoiceMenu.Instance.NextButton.GetComponent<RectTransform>();
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Top, nextButtonRect);
        
        //Wait for player to claim reward but block next button
        arrowBlackCover.gameObject.SetActive(true);
        // arrowBlackCover stays active until this BattleChoiceMenuManager object deactivates. The
        // holders are then looked up again on whichever active one FindFirstObjectByType returns,
        // since by default it skips inactive objects.
        await UniTask.WaitUntil(() => !battleChoiceMenuManager.gameObject.activeSelf);
        
        battleChoiceMenuManager = FindFirstObjectByType<BattleChoiceMenuManager>();
        enemyHolder = battleChoiceMenuManager.EnemiesHolder.GetComponent<RectTransform>();
        itemsHolder = battleChoiceMenuManager.ItemsHolder.GetComponent<RectTransform>();
        eventPanelHolder = battleChoiceMenuManager.EventPanelHolder;
        arrowBlackCover.gameObject.SetActive(false);
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Bottom, enemyHolder);
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Top, itemsHolder, eventPanelHolder);
        
        //Show fight button
        EncounterChoiceMenu.Instance.FightButton.SetActive(true);
        await BattleTutorialManager.Instance.ShowTutorialMessage(GetNextMessage().GetLocalizedString(), 
            BattleTutorialManager.TextPosition.Top, EncounterChoiceMenu.Instance.FightButton.GetComponent<RectTransform>());
        
        // The flag is saved only after the last message, so an interrupted sequence runs again
        // when its conditions next hold.
        SaveManager.SetGlobalValue(HasSeenBasicEncounterChoiceTutorialKey, true);
        isShowingTutorialMessage = false;
    }

    
    /// <summary>
    /// Needs at least two part2Messages; its flag is saved only after both have been shown.
    /// </summary>
    private async UniTask ShowSecondPartEncounterChoiceTutorial()
    {
        isShowingTutorialMessage = true;
        
        //display backpack message
        await BattleTutorialManager.Instance.ShowTutorialMessage(part2Messages[0].GetLocalizedString(),
           BattleTutorialManager.TextPosition.Top, backpackButton);
        
        //Display deck message
        await BattleTutorialManager.Instance.ShowTutorialMessage(part2Messages[1].GetLocalizedString(),
            BattleTutorialManager.TextPosition.Top, deckButton);
        
        SaveManager.SetGlobalValue(HasSeenSecondPartEncounterChoiceTutorialKey, true);
        isShowingTutorialMessage = false;
    }
    
    /// <summary>
    /// Returns the current message and advances the index, or null once every entry has been used.
    /// </summary>
    private UnityEngine.Localization.LocalizedString GetNextMessage()
    {
        if(currentMessageIndex < messages.Count)
        {
            return messages[currentMessageIndex++];
        }
        
        return null;
    }
}
