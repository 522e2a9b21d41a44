/*
 * Runs a scripted lane and speed walkthrough for the tutorial diary event whose currentEventIndex
 * is 3. Start checks the same gate that Update uses, finds the BattleManager and launches the
 * message sequence without waiting for it. Update runs every frame and keeps the end-turn button
 * blocked until the player has queued enough pending attacks. The sequence waits on battle state
 * and on board animations between steps. It points each message at card, speed or attack
 * transforms, and it reads the serialized messages list from index 0 to index 6.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ForthBattleTutorial : MonoBehaviour
{
    BattleManager battleManager;

    [SerializeField]
    private List<LocalizedString> messages = new List<LocalizedString>();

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

        // The number of attacks required depends on how many creatures the player can use. For
        // example, one card in hand plus one creature on the board makes 2, so the button stays
        // blocked until there are two pending attacks. With no cards in hand and one creature on
        // the board, the total is 1, so one pending attack is enough.
        if (battleManager.BattleState.Player1State.Hand.Count + battleManager.BattleState.Player1State.BoardCreatures.Values.Count >= 2)
            EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count < 2;

        else
            EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count < 1;
    }

    /// <summary>
    /// Declared async void so that Start can launch the sequence without awaiting it.
    /// </summary>
    private async void ShowTutorial()
    {
        await PlayLaneTutorial();
    }

    private async UniTask PlayLaneTutorial()
    {
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;

        // Both of the player's lanes must be filled before the lanes are explained.
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.BoardCreatures.Values.Count >= 2);

        // Waits for board animations to finish so the card transforms are in their final positions
        // before they are highlighted.
        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);

        // Creatures are looked up by keys 0 and 1, so both entries must exist on each side.
        CreatureInstance enemyCreature1 = battleManager.BattleState.Player2State.BoardCreatures[0];
        CreatureInstance enemyCreature2 = battleManager.BattleState.Player2State.BoardCreatures[1];

        CreatureInstance playerCreature1 = battleManager.BattleState.Player1State.BoardCreatures[0];
        CreatureInstance playerCreature2 = battleManager.BattleState.Player1State.BoardCreatures[1];

        DisplayScripts.BoardDisplayManager boardDisplayManager = battleManager.boardDisplayManager;
        // Each message is awaited, so the messages appear strictly one after another.
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Right,
            boardDisplayManager.GetCardRectTransform(enemyCreature1), boardDisplayManager.GetCardRectTransform(playerCreature1));
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Left,
            boardDisplayManager.GetCardRectTransform(enemyCreature2), boardDisplayManager.GetCardRectTransform(playerCreature2));
        // Highlights the speed indicators of the pair of creatures stored under key 1.
        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Left,
            GetCreatureSpeedIndicator(enemyCreature2), GetCreatureSpeedIndicator(playerCreature2));

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[4].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);

        // A TurnCount above 0 means the first turn has been played.
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount > 0);

        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);

        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[5].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);

        // Waits until at least one enemy creature has gone to the graveyard.
        await UniTask.WaitUntil(() => battleManager.BattleState.Player2State.Graveyard.Count > 0);

        await UniTask.WaitUntil(() => !battleManager.boardDisplayManager.isTurnInProgress);

        await UniTask.Delay(600);

        // Waits until the enemy board has a creature again, so FirstOrDefault below returns one.
        await UniTask.WaitUntil(() => battleManager.BattleState.Player2State.BoardCreatures.Values.Count > 0);

        // Picks the enemy creature with the highest CurrentHealth. When several share that value,
        // the first one in enumeration order is taken.
        CreatureInstance creatureWithMostAttack = battleManager.BattleState.Player2State.BoardCreatures.Values.OrderByDescending(c => c.CurrentHealth).FirstOrDefault();
        // GetComponentInChildren returns the first AttackDisplayer found under that card.
        Transform attackTransform = battleManager.boardDisplayManager.GetCardRectTransform(creatureWithMostAttack).gameObject.GetComponentInChildren<DisplayScripts.AttackDisplayer>().transform;


        await BattleTutorialManager.Instance.ShowTutorialMessage(messages[6].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, attackTransform.GetComponent<RectTransform>());
    }

    private RectTransform GetCreatureSpeedIndicator(CreatureInstance creature)
    {
        // The speed indicator is the parent object of the currentSpeed element, not the element
        // itself.
        return battleManager.boardDisplayManager.GetCardRectTransform(creature).GetComponentInChildren<DisplayScripts.CreatureCardDisplayer>().currentSpeed.transform.parent.GetComponent<RectTransform>();
    }

    private bool ShouldPlayThisTutorial()
    {
        if (DiaryProgressionManager.Instance == null)
            return false;

        return DiaryProgressionManager.Instance.IsTutorial && DiaryProgressionManager.Instance.currentEventIndex == 3;
    }
}
