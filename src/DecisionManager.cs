/*
 * Turns UI and AI requests into decision objects and passes each one to the serialized
 * BattleManager through AddInstantaneousDecision, so callers never touch battle state directly.
 * The component publishes itself as the static Instance in Awake. Player-side actions also set
 * UndoButtonDisplayer's ActionPerformedThisTurn flag. End turn, undo and redo never set it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecisionManager: MonoBehaviour {

    /// <summary>
    /// Set in Awake with no duplicate check, so callers reach whichever DecisionManager woke last.
    /// </summary>
    public static DecisionManager Instance {get; private set;}

    [SerializeField]
    private BattleManager battleManager;

    private void Awake() {
        DecisionManager.Instance = this;
    }

    /// <summary>
    /// Every public request goes through here. The decision is handed to BattleManager as an
    /// instantaneous decision and is not applied in this class.
    /// </summary>
    private void SendInstantDecision(AbstractDecision decision) {
        battleManager.AddInstantaneousDecision(decision);
    }

    public void RequestInitializeBattle(bool isPlayer1, List<CreatureInstance> deck, List<ItemInstance> items, List<PlayerState.BossPhase> bossPhases)
    {
        InitializePlayerStateDecision decision = new InitializePlayerStateDecision(isPlayer1, deck, items, bossPhases);
        this.SendInstantDecision(decision);
    }

    public void RequestAttack(CreatureInstance attacker, AttackInstance attack)
    {
        var decision = new SelectAttackDecision(attack, attacker);
        this.SendInstantDecision(decision);
        
        // Attacks by player 2 creatures leave the undo flag untouched, so only the player 1 side
        // marks that an action happened this turn.
        if (!attacker.IsPlayer2Creature)
            UndoButtonDisplayer.Instance.ActionPerformedThisTurn = true;
    }

    public void RequestCardPlacement(CardInstance handCard, int slotId)
    {
        // The hand card is cast to CreatureInstance, so a card of any other type throws
        // InvalidCastException here. This path always passes true as the third argument.
        var decision = new PlaceCardToBoardDecision((CreatureInstance) handCard, slotId, true);
        this.SendInstantDecision(decision);
        UndoButtonDisplayer.Instance.ActionPerformedThisTurn = true;
    }

    public void RequestCardMove(CreatureInstance card, int slotId)
    {
        MoveCardInBoardDecision decision = new MoveCardInBoardDecision(card, slotId);
        this.SendInstantDecision(decision);
        
        // As with attacks, a move by a player 2 creature does not set the undo flag.
        if (!card.IsPlayer2Creature)
            UndoButtonDisplayer.Instance.ActionPerformedThisTurn = true;
    }

    public void RequestRetreat(CardInstance card, bool isPlayer1)
    {
        RetreatDecision decision = new RetreatDecision((CreatureInstance) card, isPlayer1);
        this.SendInstantDecision(decision);
        UndoButtonDisplayer.Instance.ActionPerformedThisTurn = true;
    }

    public void RequestUseItem(ItemInstance item, CardInstance target, bool isPlayer1)
    {
        UseItemDecision decision = new UseItemDecision(item, (CreatureInstance) target, isPlayer1);
        this.SendInstantDecision(decision);
        UndoButtonDisplayer.Instance.ActionPerformedThisTurn = true;
    }

    public void RequestEndTurn(bool isPlayer1)
    {
        EndTurnDecision decision = new EndTurnDecision(isPlayer1);
        this.SendInstantDecision(decision);
    }

    public void RequestUndoLastTurn()
    {
        UndoLastTurnDecision decision = new UndoLastTurnDecision();
        this.SendInstantDecision(decision);
    }

    public void RequestRedoLastTurn()
    {
        RedoTurnDecision decision = new RedoTurnDecision();
        this.SendInstantDecision(decision);
    }
}
