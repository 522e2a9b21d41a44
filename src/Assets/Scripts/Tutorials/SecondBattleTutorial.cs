/*
 * Runs the speed and attack-priority walkthrough for the tutorial diary event whose
 * currentEventIndex is 1. Start checks the gate and launches the message sequence, which first
 * blocks both holders and the undo button. Update keeps end turn blocked until at least one attack
 * is pending. After the first turn, the sequence points at the speed indicators and at a priority
 * attack. It then waits for an enemy creature to reach the graveyard and pauses time while it
 * explains the remaining-creatures counter. Finally it brings in the next enemy and reads the
 * creatures again for the last two messages, using messages 0 to 5.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class SecondBattleTutorial : MonoBehaviour
{
    [SerializeField]
    private RectTransform remainingCreaturesCounter;

    [SerializeField]
    private List<LocalizedString> messages = new List<LocalizedString>();


    BattleManager battleManager;

    private void Start()
    {
        if (!ShouldPlayThisTutorial())
            return;


        battleManager = FindFirstObjectByType<BattleManager>();

        ShowTutorial();
    }

    private void Update()
    {
        if (!ShouldPlayThisTutorial())
            return;

        // The end-turn button is blocked only while no attack is pending.
        EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count == 0;
    }

    private async void ShowTutorial()
    {
        HoldersDisplayManager.Instance.leftBlockedByTutorial = true;
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;

        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > 0);

        // Gives the first turn's display time to settle before the board is read.
        await UniTask.Delay(1000);

        // Takes the first creature in each side's board values.
        CreatureInstance placedPlayerCreature = battleManager.BattleState.GetPlayerState(isPlayer1: true).BoardCreatures.Values.First();
        //Get the only enemy creature
        CreatureInstance enemyCreature = battleManager.BattleState.GetPlayerState(isPlayer1: false).BoardCreatures.Values.First();

        RectTransform playerSpeedIndicator = GetCreatureSpeedIndicator(placedPlayerCreature);
        RectTransform opponentSpeedIndicator = GetCreatureSpeedIndicator(enemyCreature);

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, playerSpeedIndicator);
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, opponentSpeedIndicator);

        // Finds the first attack on the player's card with an AttackPriority above 0. First throws
        // if no such attack exists.
        Transform attackTransform = battleManager.boardDisplayManager.GetCardRectTransform(placedPlayerCreature).gameObject.GetComponentsInChildren<DisplayScripts.AttackDisplayer>().ToList().Where(x => x.DisplayedAttack.AttackPriority > 0).First().transform;

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, attackTransform.GetComponent<RectTransform>());

        await UniTask.WaitUntil(() => battleManager.BattleState.GetPlayerState(isPlayer1: false).Graveyard.Count > 0);

        await UniTask.Delay(600);

        // Time-scaled gameplay is frozen while the counter message is up and restored to 1 after
        // it completes.
        Time.timeScale = 0;
        // The counter's Canvas stops overriding sort order only while it is highlighted, and the
        // override is turned back on right after.
        remainingCreaturesCounter.GetComponent<Canvas>().overrideSorting = false;

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, remainingCreaturesCounter);
        remainingCreaturesCounter.GetComponent<Canvas>().overrideSorting = true;

        Time.timeScale = 1;

        // Forces the upcoming enemy onto the board so the final messages have a new opponent to
        // point at.
        UpcomingEnemyDisplayer.Instance.ForceMoveIn();

        await UniTask.Delay(1000);

        // Both creatures are read again because the enemy board changed after a creature went to
        // the graveyard.
        enemyCreature = battleManager.BattleState.GetPlayerState(isPlayer1: false).BoardCreatures.Values.First();
        opponentSpeedIndicator = GetCreatureSpeedIndicator(enemyCreature);

        placedPlayerCreature = battleManager.BattleState.GetPlayerState(isPlayer1: true).BoardCreatures.Values.First();
        playerSpeedIndicator = GetCreatureSpeedIndicator(placedPlayerCreature);

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[4].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, playerSpeedIndicator, opponentSpeedIndicator);
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[5].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, playerSpeedIndicator, opponentSpeedIndicator);
    }



    /// <summary>
    /// Static: it reaches the board display manager through the creature's own player state and
    /// battle state, so it needs no instance field.
    /// </summary>
    public static RectTransform GetCreatureSpeedIndicator(CreatureInstance creature)
    {
        return creature.CurrentPlayerState.BattleState.BattleManager.boardDisplayManager.GetCardRectTransform(creature).GetComponentInChildren<DisplayScripts.CreatureCardDisplayer>().currentSpeed.transform.parent.GetComponent<RectTransform>();
    }
    private bool ShouldPlayThisTutorial()
    {
        if (DiaryProgressionManager.Instance == null)
            return false;

        // Runs only during the tutorial and only for diary event index 1.
        return DiaryProgressionManager.Instance.IsTutorial && DiaryProgressionManager.Instance.currentEventIndex == 1;
    }
}
