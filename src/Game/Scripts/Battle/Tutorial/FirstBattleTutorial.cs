/*
 * Runs the opening battle's tutorial, active only at tutorial event index 0. It brings the hand
 * canvas to the screen centre for two messages and tweens it back. It then waits for a first
 * player creature and a first pending attack, highlighting that creature's attack and then the
 * end-turn button. Update keeps the end-turn button locked each frame while the player has no
 * pending attack.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using Ease = DG.Tweening.Ease;

public class FirstBattleTutorial : MonoBehaviour
{
    [SerializeField] private Vector3 centerOffset = new (0, 0, 0);
    [SerializeField] private RectTransform handCanvas;
    [SerializeField] private RectTransform centerScreen;
    [SerializeField] private RectTransform endTurnButton;
    
    [SerializeField] private List<UnityEngine.Localization.LocalizedString> messages = new();
    private BattleManager battleManager;
    
    private void Start()
    {
        if(!ShouldPlayThisTutorial())
        {
            return;
        }
        
        battleManager = FindFirstObjectByType<BattleManager>();
        ShowTutorial();
    }
    
    private void Update()
    {
        if (!ShouldPlayThisTutorial())
        {
            return;
        }
        
        // Zero pending attacks lock the button; one queued attack unlocks it.
        EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count == 0;
    }

    private async void ShowTutorial()
    {
        //hide holders
        HoldersDisplayManager.Instance.leftBlockedByTutorial = true;
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        UpcomingEnemyDisplayer.Instance.blockedByTutorial = true;
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;
        
        //remove canvas sort
        handCanvas.GetComponent<Canvas>().overrideSorting = false;
        await UniTask.NextFrame();
        
        //move hand to centerScreen
        Vector3 initialHandPosition = handCanvas.position;
        // The position is saved first so the tween below can return the hand; centerOffset shifts
        // it away from the centre marker.
        handCanvas.position = centerScreen.position + centerOffset;
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, handCanvas);
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, handCanvas);
        
        handCanvas.GetComponent<Canvas>().overrideSorting = true;
        
        //move hand back to its position
        handCanvas.DOMove(initialHandPosition, 0.5f).SetEase(Ease.OutBack);

        //wait for a creature to be on the board
        await UniTask.WaitUntil(() => battleManager.BattleState.GetPlayerState(true).BoardCreatures.Count > 0);

        //wait for half a second to let time for enemy creature to show up
        await UniTask.Delay(500);
        
        //get first creature
        CreatureInstance creature = battleManager.BattleState.GetPlayerState(true).BoardCreatures.Values.First();
        // Takes the first AttackDisplayer on the first player creature's card; the 500 ms delay
        // above leaves time for the opposing creature to appear.
        Transform attack = battleManager.boardDisplayManager.GetCardRectTransform(creature).gameObject.GetComponentInChildren<AttackDisplayer>().transform;

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, attack.GetComponent<RectTransform>());
        
        //wait for attack pending
        await UniTask.WaitUntil(() => battleManager.BattleState.GetPlayerState(true).PendingAttacks.Count > 0);
        await UniTask.Delay(500);
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, endTurnButton);
        
        EndTurnButtonManager.Instance.RefreshPosition();
        
    }
    private bool ShouldPlayThisTutorial()
    {
        if(DiaryProgressionManager.Instance == null)
        {
            return false;
        }
        
        // Start and Update both depend on this check, and battleManager is only assigned when it
        // returns true.
        return DiaryProgressionManager.Instance.IsTutorial && DiaryProgressionManager.Instance.currentEventIndex == 0;
    }
}
