/*
 * Holds the two player states for one battle, along with the slot count, the turn counter and the
 * history. It answers board-geometry queries by building BattlePosition values from slot indices
 * on one side. A creature's side comes from its CurrentPlayerState, and a position resolves back
 * to a creature through that side's BoardCreatures dictionary. The nested snapshot captures the
 * history, both player states, the turn count and the retreat whistle's remaining uses, and
 * Restore writes them back into the live objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class BattleState
{
    [field: NonSerialized] public BattleManager BattleManager { get; private set; }
    /// <summary>
    /// The default of 3 only holds until the constructor assigns the numberOfSlots argument.
    /// </summary>
    [field: NonSerialized]
    public int NumberOfSlots { get; private set; } = 3;

    public PlayerState Player1State => player1State;
    public PlayerState Player2State => player2State;

    /// <summary>
    /// The NonSerialized attribute keeps both player states out of this Serializable class's
    /// serialized data.
    /// </summary>
    [NonSerialized] PlayerState player1State;
    [NonSerialized] PlayerState player2State;

    public int TurnCount { get; set; }
    public BattleHistory BattleHistory { get; private set; }

    public BattleState(BattleManager battleManager, int numberOfSlots)
    {
        this.BattleManager = battleManager;

        player1State = new PlayerState(this);
        player2State = new PlayerState(this);

        NumberOfSlots = numberOfSlots;

        BattleHistory = new BattleHistory(this);
    }

    public PlayerState GetCreaturePlayerState(CreatureInstance creature)
    {
        return creature.CurrentPlayerState;
    }

    public PlayerState GetOpponentPlayerState(CreatureInstance creature)
    {
        PlayerState creatureState = GetCreaturePlayerState(creature);
        // Any state that is not player1State maps to player1State as the opponent, so a creature
        // whose state belongs to neither side gets player 1 as its opponent.
        return creatureState == player1State ? player2State : player1State;
    }

    public bool IsCreatureFromPlayer1(CreatureInstance creature)
    {
        // Only player 1's state is asked, so a creature owned by neither player also reads as not
        // player 1's.
        return player1State.IsCreatureFromThisPlayer(creature);
    }

    public bool IsStatePlayer1(PlayerState playerState)
    {
        return playerState == player1State;
    }

    public PlayerState GetPlayerState(bool isPlayer1)
    {
        return isPlayer1 ? player1State : player2State;
    }

    public CreatureInstance GetOpposingCreature(CreatureInstance source)
    {
        var sourceState = GetCreaturePlayerState(source);
        var opposingState = sourceState == player1State ? player2State : player1State;
        
        // Looks at the same slot index on the other side. For example, a source in player 1's slot
        // 1 faces whatever is in player 2's slot 1. When that slot is empty, FirstOrDefault yields
        // a default pair whose Value is null.
        var opposingCreature = opposingState.BoardCreatures.FirstOrDefault(x => x.Key == sourceState.GetCreatureSlotId(source)).Value;
        return opposingCreature;
    }

    public List<BattlePosition> GetAdjacentPositions(BattlePosition source)
    {
        List<BattlePosition> positions = new List<BattlePosition>();
        // Neighbours are only the slots directly left and right on the same side, and occupancy is
        // not checked. With 3 slots, slot 0 gives [1], slot 1 gives [0, 2] and slot 2 gives [1].
        int minusCount = source.slotId - 1;
        int plusCount = source.slotId + 1;

        if(minusCount >= 0)
        {
            BattlePosition adjacentPosition = new BattlePosition(this, minusCount, source.isPlayer1);
            positions.Add(adjacentPosition);
        }

        if(plusCount < NumberOfSlots)
        {
            BattlePosition adjacentPosition = new BattlePosition(this, plusCount, source.isPlayer1);
            positions.Add(adjacentPosition);
        }

        return positions;
    }

    public List<BattlePosition> GetAlliedPositions(BattlePosition source)
    {
        List<BattlePosition> positions = new List<BattlePosition>();

        // Returns every other slot on the source's side, empty or not. With 3 slots and source
        // slot 2, the result is slots 0 and 1 in that order.
        for (int i = 0; i < NumberOfSlots; i++)
        {
            if (i == source.slotId)
                continue;

            var alliedPosition = new BattlePosition(this, i, source.isPlayer1);
            positions.Add(alliedPosition);
        }

        return positions;
    }

    public BattlePosition GetCreatureBattlePosition(CreatureInstance creature)
    {
        PlayerState playerState = GetCreaturePlayerState(creature);
        // A creature that is not on the board gets null instead of a position.
        if (!playerState.IsCreatureOnTheBoard(creature))
            return null;

        int slotId = playerState.GetCreatureSlotId(creature);
        return new BattlePosition(this, slotId, IsCreatureFromPlayer1(creature));
    }

    public BattlePosition GetClosestPositionThatHasACreature(BattlePosition source)
    {
        int slotToCheck = -1;
        int distance = int.MaxValue;

        for (int i = 0; i < NumberOfSlots; i++)
        {
            if (i == source.slotId)
                continue;

            int tmpDistance = Mathf.Abs(i - source.slotId);
            var tmpBattlePosition = new BattlePosition(this, i, source.isPlayer1);

            // The strict less-than keeps the first occupied slot found at each distance, so ties
            // go to the lower index. From slot 1 with creatures in slots 0 and 2, slot 0 is taken
            // at distance 1 and slot 2 then fails 1 < 1.
            if (tmpDistance < distance && tmpBattlePosition.GetCreature() != null)
            {
                distance = tmpDistance;
                slotToCheck = i;
            }
        }

        // -1 remains when no other slot on the source's side holds a creature. The source's own
        // slot is skipped in the loop and never returned.
        if (slotToCheck == -1)
            return null;
        return new BattlePosition(this, slotToCheck, source.isPlayer1);
    }

    public List<CreatureInstance> GetAllBoardCreatures()
    {
        var list = new List<CreatureInstance>();
        GetAllBoardCreaturesNonAlloc(ref list);
        return list;
    }

    /// <summary>
    /// Clears the caller's list and refills it so the same list can be reused across calls. Player
    /// 1's board creatures come before player 2's.
    /// </summary>
    public void GetAllBoardCreaturesNonAlloc(ref List<CreatureInstance> outputList)
    {
        outputList.Clear();
        outputList.AddRange(player1State.BoardCreatures.Values.Concat(player2State.BoardCreatures.Values));
    }

    /// <summary>
    /// Gathers in groups: boards, hands, draw piles, discard piles and then graveyards, with player
    /// 1 before player 2 within each group.
    /// </summary>
    public List<CreatureInstance> GetAllCreaturesEvenOutsideOfBoard()
    {
        var list = new List<CreatureInstance>();
        
        list.AddRange(player1State.BoardCreatures.Values);
        list.AddRange(player2State.BoardCreatures.Values);

        list.AddRange(player1State.Hand);
        list.AddRange(player2State.Hand);
        
        list.AddRange(player1State.DrawPile);
        list.AddRange(player2State.DrawPile);
        
        list.AddRange(player1State.DiscardPile);
        list.AddRange(player2State.DiscardPile);
        
        list.AddRange(player1State.Graveyard);
        list.AddRange(player2State.Graveyard);

        return list;
    }

    public class BattleStateSnapshot
    {
        public int TurnCount { get; private set; }
        public BattleHistory.BattleHistorySnapshot BattleHistorySnapshot { get; private set; }
        public PlayerState.PlayerStateSnapshot Player1StateSnapshot { get; private set; }
        public PlayerState.PlayerStateSnapshot Player2StateSnapshot { get; private set; }
        public int NumberOfWhistleUses { get; private set; }

        public SnapshotMetadata Metadata { get; set; }
        
        public BattleStateSnapshot(BattleState battleState)
        {
            BattleHistorySnapshot = new BattleHistory.BattleHistorySnapshot(battleState.BattleHistory);
            Player1StateSnapshot = new PlayerState.PlayerStateSnapshot(battleState.player1State);
            Player2StateSnapshot = new PlayerState.PlayerStateSnapshot(battleState.player2State);

            TurnCount = battleState.TurnCount;
            
            // The whistle count lives on the RetreatWhistleManager singleton outside BattleState,
            // yet it is captured here so it rolls back with the rest of the battle.
            NumberOfWhistleUses = RetreatWhistleManager.Instance.NumberOfUsesLeft;

            // Metadata starts with all flags false and is assigned or filled afterwards through
            // its public setter.
            Metadata = new SnapshotMetadata();
        }

        /// <summary>
        /// Restores into the existing history and player state objects; none of the battleState
        /// fields are reassigned, so other references to them stay valid.
        /// </summary>
        public void Restore(BattleState battleState)
        {
            BattleHistorySnapshot.Restore(battleState.BattleHistory);
            Player1StateSnapshot.Restore(battleState.player1State);
            Player2StateSnapshot.Restore(battleState.player2State);
            battleState.TurnCount = TurnCount;

            RetreatWhistleManager.Instance.NumberOfUsesLeft = NumberOfWhistleUses;
        }

        public class SnapshotMetadata
        {
            public bool hasTameAttempt = false;
            public bool hasFailedTame = false;
            public float tameAttemptChance;
            
            /// <summary>
            /// True only when a tame was attempted and it failed. No attempt, or a successful tame,
            /// yields false.
            /// </summary>
            public bool ShouldNotConsumeUndoUsage => hasTameAttempt && hasFailedTame;

            public ItemInstance itemUsed;

            public CreatureScriptableObject tamedCreatureData;
            
            public bool hasPlacedCreature = false;
            public bool hasRetreatedCreature = false;
            /// <summary>
            /// One field serves both cases; hasPlacedCreature and hasRetreatedCreature tell which
            /// of the two it holds.
            /// </summary>
            public CreatureInstance placedOrRetreatedCreature;

            public bool hasUsedItem = false;
            
            public bool hasEndedTurn = false;

            public int turnCount;
        }
    }
}
