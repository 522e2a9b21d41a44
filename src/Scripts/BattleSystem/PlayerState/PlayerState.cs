/*
 * Holds one player's side of a battle: board slots keyed by slot id, hand, graveyard, draw and
 * discard piles, newly tamed creatures, items, boss phases and pending attacks, plus turn flags.
 * Decisions and the battle manager change it through its setters and collections, and the setters
 * and the add method mark each creature or item with this state as its owner. PlayerStateSnapshot
 * copies the collections and the per-creature and per-item values so undo, redo and the debug keys
 * can write them back later.
 */
using System.Collections.Generic;
using System.Linq;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

[System.Serializable]
public class PlayerState
{
    /// <summary>
    /// One boss stage: the creatures it brings and localized messages for the start of the phase.
    /// Serializable with a parameterless constructor; both lists default to empty.
    /// </summary>
    [System.Serializable]
    public class BossPhase
    {
        public List<CreatureInstance> creatures = new List<CreatureInstance>();
        public List<LocalizedString> messagesOnPhaseStart = new List<LocalizedString>();
        
        public BossPhase() { }
        
        /// <summary>
        /// Passing null for messages keeps the empty default list, so this constructor never leaves
        /// messagesOnPhaseStart null; the creatures list is stored as given, without a copy.
        /// </summary>
        public BossPhase(List<CreatureInstance> creatures, List<LocalizedString> messagesOnPhaseStart = null)
        {
            this.creatures = creatures;
            if (messagesOnPhaseStart != null)
            {
                this.messagesOnPhaseStart = messagesOnPhaseStart; 
            }
        }
    }
    
    /// <summary>
    /// Captures a player state at one moment. Collections are copied shallowly, so the copies hold
    /// the same creature and item objects; their own mutable values are saved separately in
    /// creatureSnapshots and itemSnapshots so Restore can reset both membership and values.
    /// </summary>
    public class PlayerStateSnapshot
    {
        public Dictionary<int, CreatureInstance> BoardCreaturesSnapshot { get; private set; }
        /// <summary>
        /// One snapshot per distinct creature found on the board, in hand, graveyard, draw and
        /// discard piles and boss phases, keyed by the live object that Restore writes back into.
        /// </summary>
        public Dictionary<CreatureInstance, CreatureInstance.CreatureInstanceSnapshot> creatureSnapshots = new();
        public List<CreatureInstance> HandSnapshot { get; private set; }
        
        public List<CreatureInstance> GraveyardSnapshot { get; private set; }
        
        public List<CreatureInstance> DrawPileSnapshot { get; private set; }
        
        public List<CreatureInstance> DiscardPileSnapshot { get; private set; }
        public List<CreatureInstance> NewlyTamedCreatures { get; private set; }
        public Dictionary<ItemInstance, ItemInstance.ItemInstanceSnapshot> itemSnapshots = new();
        public List<ItemInstance> ItemsSnapshot { get; private set; }
        public List<BossPhase> BossPhasesSnapshot { get; private set; }
        public List<AttackInstance> PendingAttacksSnapshot { get; private set; }
        
        public int NumberOfCreaturesTamedThisBattle { get; private set; }

        /// <summary>
        /// Copies each collection first, then builds per-object snapshots from those copies; Items
        /// is read through its getter, so the live item list gets sorted by name while being
        /// copied.
        /// </summary>
        public PlayerStateSnapshot(PlayerState playerState)
        {
            BoardCreaturesSnapshot = new Dictionary<int, CreatureInstance>(playerState.BoardCreatures);
            HandSnapshot = new List<CreatureInstance>(playerState.Hand);
            GraveyardSnapshot = new List<CreatureInstance>(playerState.Graveyard);
            DrawPileSnapshot = new List<CreatureInstance>(playerState.DrawPile);
            DiscardPileSnapshot = new List<CreatureInstance>(playerState.DiscardPile);
            ItemsSnapshot = new List<ItemInstance>(playerState.Items);
            NewlyTamedCreatures = new List<CreatureInstance>(playerState.NewlyTamedCreatures);
            
            // Only the phase list is copied; each BossPhase object and its creature list are
            // shared with the live state, so later changes to a phase's creatures are seen through
            // this snapshot too.
            BossPhasesSnapshot = new List<BossPhase>(playerState.BossPhases);
            PendingAttacksSnapshot = new List<AttackInstance>(playerState.PendingAttacks);
            NumberOfCreaturesTamedThisBattle = playerState.NumberOfCreaturesTamedThisBattle;
            
            BuildCreatureSnapshots();
            BuildItemSnapshots();
        }

        /// <summary>
        /// Walks the sources in a fixed order and skips creatures already seen, so a creature
        /// listed in two places is snapshotted once. Newly tamed creatures are not walked, so their
        /// values come back only if they also sit in another listed collection.
        /// </summary>
        private void BuildCreatureSnapshots()
        {
            foreach (CreatureInstance creature in BoardCreaturesSnapshot.Values)
            {
                if (!creatureSnapshots.ContainsKey(creature))
                {
                    creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                }
            }
            foreach (CreatureInstance creature in HandSnapshot)
            {
                if (!creatureSnapshots.ContainsKey(creature))
                {
                    creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                }
            }
            foreach (CreatureInstance creature in GraveyardSnapshot)
            {
                if (!creatureSnapshots.ContainsKey(creature))
                {
                    creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                }
            }
            foreach (CreatureInstance creature in DrawPileSnapshot)
            {
                if (!creatureSnapshots.ContainsKey(creature))
                {
                    creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                }
            }
            foreach (CreatureInstance creature in DiscardPileSnapshot)
            {
                if (!creatureSnapshots.ContainsKey(creature))
                {
                    creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                }
            }
            foreach (BossPhase bossPhase in BossPhasesSnapshot)
            {
                foreach (CreatureInstance creature in bossPhase.creatures)
                {
                    if (!creatureSnapshots.ContainsKey(creature))
                    {
                        creatureSnapshots.Add(creature, new CreatureInstance.CreatureInstanceSnapshot(creature));
                    }
                }
            }
        }
        
        /// <summary>
        /// Snapshots each distinct item once, even if the list holds it more than once.
        /// </summary>
        private void BuildItemSnapshots()
        {
            foreach (ItemInstance item in ItemsSnapshot)
            {
                if (!itemSnapshots.ContainsKey(item))
                {
                    itemSnapshots.Add(item, new ItemInstance.ItemInstanceSnapshot(item));
                }
            }
        }


        /// <summary>
        /// Replaces each collection with a fresh copy of the saved one, so later edits to the live
        /// state never change this snapshot and it can be restored again. The nested class assigns
        /// the private fields directly. Needs playerState.BattleState to be set.
        /// </summary>
        public void Restore(PlayerState playerState)
        {
            playerState.boardCreatures = new Dictionary<int, CreatureInstance>(BoardCreaturesSnapshot);
            playerState.hand = new List<CreatureInstance>(HandSnapshot);
            playerState.graveyard = new List<CreatureInstance>(GraveyardSnapshot);
            playerState.drawPile = new List<CreatureInstance>(DrawPileSnapshot);
            playerState.discardPile = new List<CreatureInstance>(DiscardPileSnapshot);
            playerState.items = new List<ItemInstance>(ItemsSnapshot);
            playerState.NewlyTamedCreatures = new List<CreatureInstance>(NewlyTamedCreatures);
            playerState.bossPhases = new List<BossPhase>(BossPhasesSnapshot);
            if (playerState.BattleState.Player1State == playerState)
            {
                playerState.PendingAttacks = new List<AttackInstance>(PendingAttacksSnapshot);
            }
            else
            {
                playerState.PendingAttacks = new List<AttackInstance>(PendingAttacksSnapshot);
            }
            playerState.NumberOfCreaturesTamedThisBattle = NumberOfCreaturesTamedThisBattle;
            // Runs after the collections are reset; objects that were not captured when the
            // snapshot was taken keep their current values.
            RestoreCreatureSnapshots(playerState);
            RestoreItemSnapshots(playerState);
        }

        private void RestoreCreatureSnapshots(PlayerState playerState)
        {
            foreach (var pair in creatureSnapshots)
            {
                var creature = pair.Key;
                var snapshot = pair.Value;
                snapshot.Restore(creature);
            }
        }
        
        private void RestoreItemSnapshots(PlayerState playerState)
        {
            foreach (var pair in itemSnapshots)
            {
                var item = pair.Key;
                var snapshot = pair.Value;
                snapshot.Restore(item);
            }
        }
    }

    /// <summary>
    /// Owning battle, fixed at construction; the add-to-hand method, GetEmptyBoardSlotIndex and
    /// snapshot Restore read it.
    /// </summary>
    public BattleState BattleState { get; private set; }
    /// <summary>
    /// Set by InitializePlayerStateDecision once deck, items and boss phases are loaded.
    /// </summary>
    public bool initialized = false;
    /// <summary>
    /// Set by EndTurnDecision; PlayerStateSnapshot neither saves nor restores it.
    /// </summary>
    public bool finishedTurnSelection = false;
    public int NumberOfCreaturesTamedThisBattle = 0;
    /// <summary>
    /// Maps slot id to creature; a missing key means an empty slot. GetEmptyBoardSlotIndex looks at
    /// ids from 0 to BattleState.NumberOfSlots minus one.
    /// </summary>
    private Dictionary<int, CreatureInstance> boardCreatures = new Dictionary<int, CreatureInstance>();
    public Dictionary<int, CreatureInstance> BoardCreatures => boardCreatures;
    
    private List<CreatureInstance> hand = new List<CreatureInstance>();
    public List<CreatureInstance> Hand => hand;
    
    private List<CreatureInstance> graveyard = new List<CreatureInstance>();
    public List<CreatureInstance> Graveyard => graveyard;

    private List<CreatureInstance> drawPile = new List<CreatureInstance>();
    public List<CreatureInstance> DrawPile => drawPile;

    private List<CreatureInstance> discardPile = new List<CreatureInstance>();
    public List<CreatureInstance> DiscardPile => discardPile;
    
    public List<CreatureInstance> NewlyTamedCreatures { get; set; } = new List<CreatureInstance>();
    
    private List<ItemInstance> items = new List<ItemInstance>();
    /// <summary>
    /// Sorts the stored list itself by ItemData.name using culture-aware string comparison and
    /// returns that same list, not a copy, so each read reorders items and callers can change the
    /// live list.
    /// </summary>
    public List<ItemInstance> Items
    {
        get
        {
            List<ItemInstance> sortedList = items;
            sortedList.Sort((x, y) =>  x.ItemData.name.CompareTo(y.ItemData.name));
            return sortedList;
        }
    }

    private List<BossPhase> bossPhases = new();
    public List<BossPhase> BossPhases => bossPhases;

    private List<AttackInstance> pendingAttacks = new List<AttackInstance>();
    public List<AttackInstance> PendingAttacks { get => pendingAttacks; set => pendingAttacks = value;}
    
    public PlayerState(BattleState battleState)
    {
        BattleState = battleState;
    }

    /// <summary>
    /// Get the slot id of a creature on the board, if it is on the board.
    /// </summary>
    /// <param name="creature"></param>
    /// <returns>-1 if it is not on the board, or the creature slot id if it is</returns>
    public int GetCreatureSlotId(CreatureInstance creature)
    {
        // Membership is checked first so a missing creature yields -1 rather than FirstOrDefault's
        // default key 0, which is a real slot.
        if (!boardCreatures.ContainsValue(creature))
        {
            return -1;
        }
        else
        {
            return boardCreatures.FirstOrDefault(x => x.Value == creature).Key;
        }
    }

    /// <summary>
    /// Get the creature being stored at a given slot id
    /// </summary>
    /// <param name="slotId"></param>
    /// <returns>null if there is no creature at that slot</returns>
    public CreatureInstance GetCreatureAtSlotId(int slotId)
    {
        return BoardCreatures.GetValueOrDefault(slotId);
    }


    /// <summary>
    /// Check if a creature is from this player board
    /// </summary>
    /// <param name="creature"></param>
    /// <returns></returns>
    public bool IsCreatureFromThisPlayer(CreatureInstance creature)
    {
        // Compares the creature's recorded owner, so this is true for creatures in the hand or
        // piles, not only on the board.
        return creature.CurrentPlayerState == this;
    }

    /// <summary>
    /// Copies the incoming list so later draws do not change the caller's deck; each creature's
    /// owner becomes this state.
    /// </summary>
    public void SetDrawPile(List<CreatureInstance> newDrawPile)
    {
        drawPile = new List<CreatureInstance>(newDrawPile);
        drawPile.ForEach(x => x.CurrentPlayerState = this);
    }
    
    /// <summary>
    /// Keeps the caller's list itself, unlike SetDrawPile, so the caller and this state share one
    /// list.
    /// </summary>
    public void SetItems(List<ItemInstance> newItems)
    {
        items = newItems;
        items.ForEach(x => x.CurrentPlayerState = this);
    }
    
    public void SetBossPhases(List<BossPhase> newBossPhases)
    {
        bossPhases = newBossPhases;
        foreach (var phase in bossPhases)
        {
            phase.creatures.ForEach(x => x.CurrentPlayerState = this);
        }
    }

    public bool IsCreatureOnTheBoard(CreatureInstance creature)
    {
        return boardCreatures.ContainsValue(creature);
    }

    /// <summary>
    /// The owner is set first in every case. Only player 1 gets a visible hand: with fewer than
    /// MaxCardsInHand cards the creature joins the hand and a card is spawned on screen; otherwise,
    /// and for the other player, it goes to the draw pile and the enemy counter is refreshed.
    /// Example: with a limit of 5 and five cards held, player 1's new card goes to the draw pile.
    /// </summary>
    public void AddCardToHandOrDrawPileIfNoRoomLeft(CreatureInstance creature)
    {
        creature.CurrentPlayerState = this;
        if (Hand.Count < BattleState.BattleManager.MaxCardsInHand && BattleState.IsStatePlayer1(this)) // Enemy AI's don't need a visible hand. We just put their cards automatically to the draw piles
        {
            Hand.Add(creature);
            BattleState.BattleManager.boardDisplayManager.SpawnCardToHand(creature);
        }
        else
        {
            DrawPile.Add(creature);
            BattleState.BattleManager.boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
        }
    }

    /// <summary>
    /// Get all creatures on the board except the given creature. Returns null if the given creature is not on the board.
    /// </summary>
    public List<CreatureInstance> GetBoardAllies(CreatureInstance creatureThatHasAllies)
    {
        if (!IsCreatureOnTheBoard(creatureThatHasAllies))
        {
            return null;
        }
        return boardCreatures
                            .Where(x => x.Value != creatureThatHasAllies )
                            .Select(x => x.Value).ToList();
    }

    /// <summary>
    /// Scans slot ids from 0 upward and returns the first free one, or -1 when every slot is
    /// filled. Example: three slots with creatures at 0 and 2 gives 1.
    /// </summary>
    public int GetEmptyBoardSlotIndex()
    {
        for (var i = 0; i < BattleState.NumberOfSlots; i++)
        {
            if (!boardCreatures.ContainsKey(i))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns a new list drawn from the board, hand, graveyard, draw pile, discard pile and newly
    /// tamed creatures; boss phase creatures are not part of it.
    /// </summary>
    public List<CreatureInstance> GetEverySingleOneCreature()
    {
        return new List<CreatureInstance>(boardCreatures.Values
            .Concat(hand)
            .Concat(graveyard)
            .Concat(drawPile)
            .Concat(discardPile)
            .Concat(NewlyTamedCreatures)
            .Concat(boardCreatures.Values));
    }
}
