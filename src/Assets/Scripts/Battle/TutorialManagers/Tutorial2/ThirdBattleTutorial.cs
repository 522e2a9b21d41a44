/*
 * Runs a scripted tutorial inside a battle, but only when diary progression is in tutorial mode at
 * event index 2. Start launches a chain of five steps that runs strictly in sequence. Each step
 * polls battle state with UniTask.WaitUntil, blocks or unblocks the holder and undo controls, and
 * shows localized messages anchored to highlighted UI. Meanwhile Update keeps the end-turn button
 * blocked while player 1 has no pending attacks. It also keeps recording player 2's first board
 * creature, which the items step uses as the creature to tame.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

public class ThirdBattleTutorial : MonoBehaviour
{
    /// <summary>
    /// Entries in several lists are read by index, so secondMoveMessages needs at least 2 entries,
    /// retreatMessages 4 and itemsMessages 7. The draw-pile and swordbird lists are shown in full,
    /// whatever their length.
    /// </summary>
    [SerializeField]
    private List<LocalizedString> secondMoveMessages = new();
    [SerializeField]
    private List<LocalizedString> retreatMessages = new();
    [SerializeField]
    private List<LocalizedString> drawPileMessages = new();
    [SerializeField]
    private List<LocalizedString> itemsMessages = new();
    [SerializeField]
    private List<LocalizedString> swordbirdHelpMessages = new();

    [SerializeField]
    private RectTransform whistle;
    [SerializeField]
    private RectTransform backpack;
    [SerializeField]
    private RectTransform discardPile;
    [SerializeField]
    private RectTransform drawPile;

    private BattleManager battleManager;

    [SerializeField]
    private ItemScriptableObject foodToGiveForTameTuto;

    /// <summary>
    /// Refreshed every frame by Update from player 2's first board creature. It keeps its last
    /// value once that board is empty.
    /// </summary>
    private CreatureInstance creatureToTameForPlayer;

    void Start()
    {
        // Update checks the same condition, so the battle manager is looked up and the chain
        // started only in the matching event.
        if (!ShouldPlayThisTutorial())
            return;
        battleManager = FindFirstObjectByType<BattleManager>();
        ShowTutorial();
    }

    private void Update()
    {
        if (!ShouldPlayThisTutorial())
            return;
        // The block is lifted as soon as player 1 has at least one pending attack and returns when
        // the count is back to zero.
        EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count == 0;
        if (battleManager.BattleState.Player2State.BoardCreatures.Values.Count > 0)
        {
            this.creatureToTameForPlayer = battleManager.BattleState.Player2State.BoardCreatures.Values.First();
        }
    }

    /// <summary>
    /// Start does not await this chain; it keeps running across frames after Start returns.
    /// </summary>
    private async void ShowTutorial()
    {
        await PlaySecondMoveTutorial();
        await PlayRetreatTutorial();
        await PlayDrawPileTutorial();
        await PlayItemsTutorial();
        await PlaySwordbirdHelpTutorial();
    }

    private async UniTask PlaySecondMoveTutorial()
    {
        HoldersDisplayManager.Instance.leftBlockedByTutorial = true;
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;
        // Wait for a creature to be placed, then keep its attack selection fixed
        await UniTask.WaitUntil(() => battleManager.BattleState.GetPlayerState(false).BoardCreatures.Count > 0);
        // Setting ChanceOfSelectingOtherAttack to 0 keeps this creature's AI on a single attack
        // choice.
        CreatureInstance creature = battleManager.BattleState.GetPlayerState(false).BoardCreatures.Values.First();
        creature.AIController.ChanceOfSelectingOtherAttack = 0;
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount >= 1);
        // Highlight the next attack and play tutorial messages
        creature = battleManager.BattleState.GetPlayerState(false).BoardCreatures.Values.First();
        AttackDisplayer[] attacks = battleManager.boardDisplayManager.GetCardRectTransform(creature).gameObject.GetComponentsInChildren<AttackDisplayer>();
        AttackDisplayer attackToHighlight = attacks[1];
        var aiController = GameObject.FindFirstObjectByType<EnemyAI>();
        aiController.ForceSelectAttackForCreature(creature, attackToHighlight.DisplayedAttack);
        await BattleTutorialManager.Instance.ShowTutorialMessage(secondMoveMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, attackToHighlight.GetComponent<RectTransform>());
        await BattleTutorialManager.Instance.ShowTutorialMessage(secondMoveMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, attackToHighlight.GetComponent<RectTransform>());
    }
    private async UniTask PlayRetreatTutorial()
    {
        // Wait for the player to end his next turn for the enemy to place his next creature
        HoldersDisplayManager.Instance.leftBlockedByTutorial = true;
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;
        // For an int, > 0 is the same test as the previous step's >= 1, so this wait is normally
        // met at once. The first creature on the GetPlayerState(true) board is then tracked.
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > 0);
        CreatureInstance placedPlayerCreature = battleManager.BattleState.GetPlayerState(true).BoardCreatures.Values.First();
        // Wait for the creature's health to be < 2 and for the turn to end before playing the tutorial
        await UniTask.WaitUntil(() => placedPlayerCreature.CurrentHealth <= 1);
        // Once health is 1 or less and the board is idle, only the right holder is unblocked, and
        // the messages follow after a 300 ms delay.
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);
        HoldersDisplayManager.Instance.rightBlockedByTutorial = false;
        await UniTask.Delay(300);

        RectTransform playerCreatureRect = battleManager.boardDisplayManager.GetCardRectTransform(placedPlayerCreature);
        await BattleTutorialManager.Instance.ShowTutorialMessage(retreatMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, playerCreatureRect);
        await BattleTutorialManager.Instance.ShowTutorialMessage(retreatMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, whistle);
        // The third retreat message is shown at the top with no highlighted target.
        await BattleTutorialManager.Instance.ShowTutorialMessage(retreatMessages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);
        await BattleTutorialManager.Instance.ShowTutorialMessage(retreatMessages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, discardPile);
    }

    private async UniTask PlayDrawPileTutorial()
    {
        // Records the turn on entry, so the draw-pile messages wait for at least one more turn to
        // pass and its display to finish. The left holder is then unblocked.
        int currentTurn = battleManager.BattleState.TurnCount;
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > currentTurn && !battleManager.boardDisplayManager.isTurnInProgress);
        HoldersDisplayManager.Instance.leftBlockedByTutorial = false;
        await UniTask.Delay(300);
        foreach (LocalizedString drawPileMessage in drawPileMessages)
        {
            await BattleTutorialManager.Instance.ShowTutorialMessage(drawPileMessage.GetLocalizedString(), BattleTutorialManager.TextPosition.Top, drawPile);
        }
    }

    private async UniTask PlayItemsTutorial()
    {
        // Waits, in order, for a creature on player 1's board, a card in player 2's graveyard and
        // an idle board. Then it swaps the holder blocks: right blocked, left open.
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.BoardCreatures.Values.Count > 0);
        await UniTask.WaitUntil(() => battleManager.BattleState.Player2State.Graveyard.Count > 0);
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        HoldersDisplayManager.Instance.leftBlockedByTutorial = false;
        await UniTask.Delay(300);

        CreatureInstance placedPlayerCreature = battleManager.BattleState.GetPlayerState(true).BoardCreatures.Values.First();
        RectTransform playerCreatureRect = battleManager.boardDisplayManager.GetCardRectTransform(placedPlayerCreature);
        // The first message highlights both the player's creature and the backpack.
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Left, playerCreatureRect, backpack);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, backpack);
        // Waits for the player's creature to go above 1 health, then for the tracked enemy
        // creature to sit at exactly 1 health on an idle board. That enemy reference comes from
        // Update.
        await UniTask.WaitUntil(() => placedPlayerCreature.CurrentHealth > 1);
        await UniTask.WaitUntil(() => creatureToTameForPlayer.CurrentHealth == 1 && !battleManager.boardDisplayManager.isTurnInProgress);
        // A new food item is built from foodToGiveForTameTuto and given to player 1 before the
        // taming messages point at the enemy creature and the backpack.
        ItemInstance item = new ItemInstance(foodToGiveForTameTuto);
        battleManager.AddItem(item, battleManager.BattleState.Player1State);
        RectTransform enemyCreatureRect = battleManager.boardDisplayManager.GetCardRectTransform(creatureToTameForPlayer);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, enemyCreatureRect);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Right);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[4].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, backpack);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[5].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);
        await BattleTutorialManager.Instance.ShowTutorialMessage(itemsMessages[6].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);
    }

    private async UniTask PlaySwordbirdHelpTutorial()
    {
        // Starts only once player 2's draw pile is empty, player 2 has a creature on the board and
        // the board is idle.
        await UniTask.WaitUntil(() => battleManager.BattleState.Player2State.DrawPile.Count == 0);
        await UniTask.WaitUntil(() => battleManager.BattleState.Player2State.BoardCreatures.Values.Count > 0);
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);

        CreatureInstance enemyCreature = battleManager.BattleState.Player2State.BoardCreatures.Values.First();
        // Takes a snapshot of the turn and the enemy's health, then waits for one more turn to
        // finish. If the health changed, the step ends with no messages. For example, 3 before and
        // 3 after shows the messages, while 3 then 2 returns.
        int turnCount = battleManager.BattleState.TurnCount;
        int oldEnemyCreatureHealth = enemyCreature.CurrentHealth;
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > turnCount && !battleManager.boardDisplayManager.isTurnInProgress);
        if(enemyCreature.CurrentHealth != oldEnemyCreatureHealth)
            return;
        // The highlight target is that creature's speed indicator, obtained through
        // SecondBattleTutorial.
        RectTransform enemySpeedToHighlight = SecondBattleTutorial.GetCreatureSpeedIndicator(enemyCreature);

        foreach(LocalizedString swordbirdHelpMessage in swordbirdHelpMessages)
        {
            await BattleTutorialManager.Instance.ShowTutorialMessage(swordbirdHelpMessage.GetLocalizedString(), BattleTutorialManager.TextPosition.Left, enemySpeedToHighlight);
        }
    }

    /// <summary>
    /// Returns false when no DiaryProgressionManager instance exists, so battles without
    /// progression skip the tutorial. Otherwise it needs both IsTutorial and currentEventIndex
    /// equal to 2.
    /// </summary>
    private bool ShouldPlayThisTutorial()
    {
        if (DiaryProgressionManager.Instance == null)
            return false;
        return DiaryProgressionManager.Instance.IsTutorial && DiaryProgressionManager.Instance.currentEventIndex == 2;
    }
}
