/*
 * Takes over the enemy side from EnemyAI in the true final boss battle, when that boss is selected
 * and the diary's final battle is running. Awake decides whether it activates. Start then turns
 * off EnemyAI's own end-turn, move-selection and card-placement and subscribes to BattleManager
 * events. Each frame, Update checks whether the enemy must act and, once per turn, runs
 * ChooseActions: retreat a card, plan and request slot moves, assign items, select attacks, then
 * request the end of turn. The event handlers show one-time boss dialogue, count player-one
 * creatures killed each turn and reset the per-turn flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// The creature, talent and move assets below are compared by reference against a card's data to
/// recognise specific cards. Each UniqueMessageSequence plays its dialogue at most once for this
/// component.
/// </summary>
public class TamerEnemyAI : MonoBehaviour
{
    // Creatures
    [SerializeField]
    private CreatureScriptableObject lightbringer;
    [SerializeField]
    private CreatureScriptableObject amalgamate;
    [SerializeField]
    private CreatureScriptableObject cognivil;
    [SerializeField]
    private CreatureScriptableObject colossalClawedSpider;
    [SerializeField]
    private CreatureScriptableObject specimen;
    // Talents
    [SerializeField]
    private TalentScriptableObject venomCureTalent;
    
    // Moves
    [SerializeField]
    private AttackScriptableObject sprintingTackleMove;
    
    // Messages Start
    [SerializeField]
    private List<LocalizedString> battleStartMessages = new List<LocalizedString>();
    
    /// <summary>
    /// Shown once, at a turn's end, when the enemy's draw pile plus its board creatures add up to
    /// three or fewer.
    /// </summary>
    [SerializeField]
    private UniqueMessageSequence fewCardsLeftMessages;
    /// <summary>
    /// Shown once, when the enemy's own specimen card is killed.
    /// </summary>
    [SerializeField]
    private UniqueMessageSequence specimenKilledMessages;
    /// <summary>
    /// Shown once, at the end of a turn in which three or more player-one creatures were killed.
    /// </summary>
    [SerializeField]
    private UniqueMessageSequence tripleKillMessages;
    
    /// <summary>
    /// This is a struct held in a field. Setting hasShownMessage through the field, as the handlers
    /// do, changes the stored value, while a copy taken into a local would not.
    /// </summary>
    [Serializable]
    public struct UniqueMessageSequence
    {
        public List<LocalizedString> messages;
        /// <summary>
        /// Runtime state, so it is hidden from the inspector. It is set before the first await, so
        /// a second call that arrives while the messages are still showing skips them.
        /// </summary>
        [HideInInspector]
        public bool hasShownMessage;
    }
    // Messages End
    
    [SerializeField]
    private LocalizedString bossDisplayName;
    
    
    /// <summary>
    /// Gate for the whole component. While it is false, Start subscribes to nothing and
    /// ShouldChooseActions never lets a turn run.
    /// </summary>
    private bool isActivated;
    
    /// <summary>
    /// Assigned in Start, and only when the component is activated.
    /// </summary>
    private EnemyAI enemyAI;
    private BattleManager battleManager;
    
    /// <summary>
    /// Set at the start of ChooseActions and cleared by OnFinishTurn, so Update starts the decision
    /// sequence once per enemy turn.
    /// </summary>
    private bool hasChosenActionsThisTurn;
    
    /// <summary>
    /// Counts player-one creatures killed since the last OnFinishTurnAsync, which reads this value
    /// and then zeroes it.
    /// </summary>
    private int numberOfKillsThisTurn;
    
    /// <summary>
    /// Read from config on each access; compared against the talents of the player's creatures when
    /// planning amalgamate's slot.
    /// </summary>
    private TalentScriptableObject SonarTalent => ConstantsManager.BattleConfig.sonarTalent;
    
    /// <summary>
    /// Activates only when the selected boss is the config's true final boss and the diary reports
    /// the final battle; otherwise the component stays passive.
    /// </summary>
    private void Awake()
    {
        // A disabled component keeps isActivated at its default of false.
        if (!enabled)
        {
            return;
        }
        if (BossSelectionMenu.SelectedBoss != null &&
            BossSelectionMenu.SelectedBoss == ConstantsManager.BattleConfig.trueFinalBoss &&
            DiaryProgressionManager.Instance.IsFinalBattle)
        {
            isActivated = true;
        }
        else
        {
            isActivated = false;
        }
    }
    
    private void Start()
    {
        
        // Inactive instances return before getting references or subscribing, so enemyAI and
        // battleManager stay unassigned.
        if (!isActivated)
        {
            return;
        }
        
        // Hands end turn, move selection and card placement over from EnemyAI to this class.
        // disableMoveSelection is lifted briefly in ChooseActions around SelectMoves.
        enemyAI = GetComponent<EnemyAI>();
        enemyAI.disableEnemyEndTurn = true;
        enemyAI.disableMoveSelection = true;
        enemyAI.disableEnemyCardPlacement = true;
        Debug.Log($"disableEnemyCardPlacement: {enemyAI.disableEnemyCardPlacement}");
        battleManager = FindFirstObjectByType<BattleManager>();
        battleManager.OnFinishTurn += OnFinishTurn;
        battleManager.OnFinishTurnAsync += OnFinishTurnAsync;
        battleManager.OnUndo += OnUndo;
        battleManager.OnBattleStartedAsync += OnBattleStarted;
        battleManager.OnKillAsync += OnKillAsync;
        // Switches the end-of-run panel to the true final boss statistics.
        EndOfRunPanelDisplay.Instance.useTrueFinalBossStats = true;
    }
    
    /// <summary>
    /// Declared async void so Unity can call it each frame. ChooseActions sets
    /// hasChosenActionsThisTurn before its first await, so later frames see the flag and do not
    /// start a second run while one is still in progress.
    /// </summary>
    private async void Update()
    {
        if (ShouldChooseActions())
        {
            await ChooseActions();
        }
    }

    /// <summary>
    /// Waits two seconds, then shows every start message in order, awaiting each one so they do not
    /// overlap. It then places the enemy's cards, which is needed because Start turned off
    /// EnemyAI's own card placement.
    /// </summary>
    private async Task OnBattleStarted()
    {
        await UniTask.Delay(2000);
        foreach (LocalizedString message in battleStartMessages)
        {
            await ShowPlayerDialogue(message.GetLocalizedString());
        }
        await battleManager.EnemyPlaceCardsToBoard();
        
    }

    private async Task OnKillAsync((CreatureInstance creature, DamageContext context) tuple)
    {
        if (!specimenKilledMessages.hasShownMessage && tuple.creature.CreatureData == specimen && tuple.creature.IsPlayer2Creature)
        {
            specimenKilledMessages.hasShownMessage = true;
            foreach(var message in specimenKilledMessages.messages)
            {
                await ShowPlayerDialogue(message.GetLocalizedString());
            }
        }
        // Only deaths on the player-one side count toward the triple-kill dialogue; Player2
        // creatures are this AI's side.
        if (!tuple.creature.IsPlayer2Creature)
        {
            numberOfKillsThisTurn++;
        }
    }
    
    /// <summary>
    /// Synchronous turn-end hook that clears the per-turn flag, so Update can choose actions again
    /// on the next enemy turn.
    /// </summary>
    private void OnFinishTurn()
    {
        hasChosenActionsThisTurn = false;
    }
    
    private async Task OnFinishTurnAsync()
    {
        // Example: two cards in the draw pile and one creature on the board give 3, which triggers
        // the messages; a total of 4 would not.
        if (!fewCardsLeftMessages.hasShownMessage && battleManager.BattleState.Player2State.DrawPile.Count + battleManager.BattleState.Player2State.BoardCreatures.Values.Count <= 3)
        {
            fewCardsLeftMessages.hasShownMessage = true;
            foreach(var message in fewCardsLeftMessages.messages)
            {
                await ShowPlayerDialogue(message.GetLocalizedString());
            }
        }
        // Checked after the few-cards messages, so both sequences can play at the same turn end,
        // in this order.
        if (numberOfKillsThisTurn >= 3 && !tripleKillMessages.hasShownMessage)
        {
            tripleKillMessages.hasShownMessage = true;
            foreach(var message in tripleKillMessages.messages)
            {
                await ShowPlayerDialogue(message.GetLocalizedString());
            }
        }
        // Reset at every turn end whether or not dialogue played, so kills never carry over into
        // the next turn.
        numberOfKillsThisTurn = 0;
    }
    
    /// <summary>
    /// On undo, clears the move each enemy board creature had selected. A failure on one creature
    /// is logged and the loop moves on to the next.
    /// </summary>
    private void OnUndo()
    {
        if (!isActivated)
        {
            return;
        }
        var cardsOnBoard = battleManager.BattleState.Player2State.BoardCreatures;
        foreach (var (slotId, creature) in cardsOnBoard)
        {
            try
            {
                enemyAI.ForceUnselectCurrentMove(creature);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error UNseleting move for creature {creature.CardName}: {e}");
            }
        }
    }
    
    /// <summary>
    /// Returns true only when the component is active, has not acted this turn, battle progress is
    /// Default and the board display is waiting for the other player, which is taken as the sign
    /// that the enemy side must act.
    /// </summary>
    private bool ShouldChooseActions()
    {
        // Checked first, so battleManager, which stays unassigned when inactive, is not
        // dereferenced.
        if (!isActivated)
        {
            return false;
        }
        if (hasChosenActionsThisTurn)
        {
            return false;
        }
        if (battleManager.Progress!= BattleManager.BattleProgress.Default)
        {
            return false;
        }
        if (!battleManager.boardDisplayManager.isWaitingForOtherPlayer)
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Runs the turn in a fixed order: retreat, slot moves, items, attack selection, then end turn.
    /// Each step has its own try/catch, so an exception in one is logged and the later steps and
    /// the end-turn request still happen.
    /// </summary>
    private async Task ChooseActions()
    {
        // Set before any await, so the next Update frame cannot start a parallel run.
        hasChosenActionsThisTurn = true;
        
        await UniTask.Delay(100);
        try
        {
            await RetreatCards();
        }
        catch (Exception e)
        {
            Debug.LogError($"TamerAI Error during RetreatCards: {e} {e.StackTrace}");
        }
        
        try
        {
            await MoveCards();
        }
        catch (Exception e)
        {
            Debug.LogError($"TamerAI Error during MoveCards: {e} {e.StackTrace}");
        }
        
        try
        {
            await UseItems();
        }
        catch (Exception e)
        {
            Debug.LogError($"TamerAI Error during UseItems: {e} {e.StackTrace}");
        }
        
        // EnemyAI's move selection is enabled only while SelectMoves runs and is disabled again
        // right after it.
        enemyAI.disableMoveSelection = false;
        try
        {
            await SelectMoves();
        }
        catch (Exception e)
        {
            Debug.LogError($"TamerAI Error during SelectMoves: {e} {e.StackTrace}");
        }
        enemyAI.disableMoveSelection = true;
        
        // After a short pause, waits until no dialogue box has been shown for 400 ms, so dialogue
        // triggered during the turn can finish before the turn ends.
        await UniTask.Delay(300);
        await HasDialogueBoxBeenHiddenForLong();
        // Passing isPlayer1 false asks DecisionManager to end the enemy's turn.
        DecisionManager.Instance.RequestEndTurn(isPlayer1: false);
        Debug.Log("TamerEnemyAI: finished choosing actions");
    }
    
    /// <summary>
    /// Retreats at most one creature per turn by simulating the retreat whistle on the candidate
    /// chosen by GetCardToRetreat.
    /// </summary>
    private async Task RetreatCards()
    {
        if (battleManager.BattleState.Player2State.BoardCreatures.Values.Count == 0)
        {
            return;
        }
        // With an empty draw pile there is nothing to bring in, so no retreat happens.
        if (battleManager.BattleState.Player2State.DrawPile.Count == 0)
        {
            return;
        }
        await UniTask.Delay(200);
        CreatureInstance creatureToRetreat = GetCardToRetreat();
        if (creatureToRetreat == null)
        {
            return;
        }
        // Reorders the draw pile right before the whistle, so the pile is already in the preferred
        // order when the whistle is processed.
        SortDrawPile();
        await RetreatWhistleManager.Instance.SimulateEnemyWhistle(creatureToRetreat);
        await UniTask.Delay(200);
        // Waits only if the pile still has cards: first for the retreated creature to leave, then
        // until the board holds more than two creatures, which is taken as the sign that the
        // replacement has arrived.
        if (battleManager.BattleState.Player2State.DrawPile.Count > 0)
        {
            // wait for creature to leave the board
            await UniTask.WaitUntil(()=>!battleManager.BattleState.Player2State.BoardCreatures.Values.Contains(creatureToRetreat));
            // wait for the replacement to be placed
            await UniTask.WaitUntil(()=>battleManager.BattleState.Player2State.BoardCreatures.Values.Count>2);
        }

        foreach (var creature in battleManager.BattleState.Player2State.BoardCreatures.Values)
        {
            Debug.Log($"Enemy board: {creature.CardName} in slot {battleManager.BattleState.Player2State.GetCreatureSlotId(creature)}");   
        }
    }

    private void SortDrawPile()
    {
        // On the first turn (TurnCount 0), the comparer treats a colossalClawedSpider card as
        // smaller than anything it is compared to, moving such cards toward the front. On later
        // turns, cards are ordered by score instead.
        if (battleManager.BattleState.TurnCount == 0)
        {
            battleManager.BattleState.Player2State.DrawPile.Sort((a, b) =>
            {
                if (a.CreatureData == colossalClawedSpider)
                {
                    return -1;
                }
                return 1;
            });
        }
        else
        {
            // Cards missing from this table score 0. Example: lightbringer (30), amalgamate (20)
            // and cognivil (10) sort in that order, ahead of colossalClawedSpider and specimen at
            // 1 and any other card at 0.
            Dictionary<CreatureScriptableObject, int> creatureScores = new()
            {
                { lightbringer, 30 },
                { amalgamate, 20 },
                { cognivil, 10 },
                { colossalClawedSpider, 1 },
                { specimen, 1 },
            };
        
            battleManager.BattleState.Player2State.DrawPile.Sort((a, b) =>
            {
                
                int aScore = creatureScores.ContainsKey(a.CreatureData) ? creatureScores[a.CreatureData] : 0;
                int bScore = creatureScores.ContainsKey(b.CreatureData) ? creatureScores[b.CreatureData] : 0;
                // Comparing bScore to aScore gives descending order, highest score first.
                return bScore.CompareTo(aScore);
            });
        }
    }

    /// <summary>
    /// Scores each enemy board creature. Returns null when every score is 0, which also covers an
    /// empty board because All is true for no values. Otherwise it picks at random among the
    /// creatures tied for the highest score.
    /// </summary>
    private CreatureInstance GetCardToRetreat()
    {
        Dictionary<CreatureInstance, int> allScores = new Dictionary<CreatureInstance, int>();
        var boardCreatures = battleManager.BattleState.Player2State.BoardCreatures.Values.ToList();
        foreach (CreatureInstance creature in boardCreatures)
        {
            int score = GetCardToRetreatScore(creature);
            allScores.Add(creature, score);
        }

        if (allScores.Values.All(score => score == 0))
        {
            return null;
        }
        
        // Scores are small ints, so taking the max as a float and comparing with
        // Mathf.Approximately acts as exact equality here.
        float maxScore = allScores.Values.Max();
        List<CreatureInstance> tiedMaximums = allScores.Where(kv => Mathf.Approximately(kv.Value, maxScore)).Select(kv => kv.Key).ToList();
        if (tiedMaximums.Count == 0)
        {
            return null;
        }
        return tiedMaximums.GetRandomElement();
    }
        
    /// <summary>
    /// A higher score means more worth retreating, and 0 keeps the creature on the board. The base
    /// is 1, or 5 for cognivil, plus the total amount of negative tokens; with the venom cure
    /// talent, poison amounts are subtracted. Example: a cognivil whose negative tokens total 3,
    /// none of them poison, scores 5 + 3 = 8.
    /// </summary>
    private int GetCardToRetreatScore(CreatureInstance creature)
    {
        int score = 1;
        // don't retreat lightbringer if amalgamate is out
        if (creature.CreatureData == lightbringer && battleManager.BattleState.Player2State.BoardCreatures.Values.Any(c => c.CreatureData == amalgamate))
        {
            return 0;
        }
        // don't retreat amalgamate if lightbringer is out
        if (creature.CreatureData == amalgamate && battleManager.BattleState.Player2State.BoardCreatures.Values.Any(c => c.CreatureData == lightbringer))
        {
            return 0;
        }
        // A dizzy creature is never chosen for retreat, whatever its other tokens.
        if (creature.TokenInstances.Any(token=>token.TokenData== ConstantsManager.BattleConfig.dizzyToken))
        {
            return 0;
        }
        if (creature.CreatureData == cognivil)
        {
            score = 5;
        }
        score += creature.TokenInstances.Where(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative).Sum(token => token.Amount);
        
        // With the venom cure talent, poison is subtracted so it does not push the creature toward
        // retreat.
        bool negateVenomCount = creature.TalentInstances.Any(t => t.TalentData == venomCureTalent);
        if (negateVenomCount)
        {
            score -= creature.TokenInstances.Where(token => token.TokenData == ConstantsManager.BattleConfig.poisonToken).Sum(token => token.Amount);
        }
        return score;
    }
    
    /// <summary>
    /// Plans new slots in a dictionary first, adjusting the plan step by step. Then it requests a
    /// move for each creature whose planned slot differs from its current one.
    /// </summary>
    private async Task MoveCards()
    {
        var creatures = new List<CreatureInstance>(battleManager.BattleState.Player2State.BoardCreatures.Values);
        // With fewer than two creatures there is nothing to rearrange; this check also guarantees
        // the random pick below can find a second, distinct index.
        if (creatures.Count < 2)
        {
            return;
        } 
        // Create planned slot assignments (without moving cards)
        Dictionary<CreatureInstance, int> plannedSlots = new Dictionary<CreatureInstance, int>();
        foreach (CreatureInstance creature in creatures)
        {
            int currentSlot = battleManager.BattleState.Player2State.GetCreatureSlotId(creature);
            plannedSlots[creature] = currentSlot;
        }
    
        // The local lightbringer shadows the field: this.lightbringer is the asset, while the
        // local is the matching board instance, or null.
        CreatureInstance amalgam = creatures.FirstOrDefault(c => c.CreatureData == amalgamate);
        CreatureInstance lightbringer = creatures.FirstOrDefault(c => c.CreatureData == this.lightbringer);
        // Read before any planning. When amalgamate has a speed token, the lightbringer pairing
        // below is skipped and a random swap runs instead.
        bool amalgamHasSpeedToken = false;
        if (amalgam != null)
        {
            amalgamHasSpeedToken = amalgam.TokenInstances.Any(t => t.TokenData == ConstantsManager.BattleConfig.speedToken);
        }
        // Move Amalgam out of the front slot
        if (amalgam != null)
        {
            // Slot 0 is the front. Random.Range with ints excludes its upper bound, so the target
            // is 1 to NumberOfSlots − 1; with 3 slots that is 1 or 2.
            if (plannedSlots[amalgam] == 0)
            {
                int backSlot = battleManager.BattleState.NumberOfSlots - 1;
                int randomSlot = UnityEngine.Random.Range(1, backSlot + 1);
                SwapPositions(plannedSlots, amalgam, randomSlot);
            }
        }
        
        // Handle Sonar avoidance
        if (amalgam != null)
        {
            // Player-one creatures with the Sonar talent; the slots they stand in are avoided for
            // amalgamate.
            var playerCreatures = battleManager.BattleState.Player1State.BoardCreatures.Values.Where(c => 
                c.TalentInstances.Any(t => t.TalentData == SonarTalent)).ToList();

            foreach (CreatureInstance sonarCreature in playerCreatures)
            {
                int sonarSlot = battleManager.BattleState.Player1State.GetCreatureSlotId(sonarCreature);
                
                // If amalgamate's planned slot matches a Sonar creature's slot, amalgamate moves
                // to the highest slot that no Sonar creature occupies. Example: with 4 slots and
                // Sonar at 1 and 3, slots 0 and 2 are free, so amalgamate goes to 2. If every slot
                // is marked, the plan is left unchanged.
                if (plannedSlots[amalgam] == sonarSlot) // Amalgam is planned to move to this slot
                {
                    var sonarMarkedSlots = playerCreatures.Select(c => battleManager.BattleState.Player1State.GetCreatureSlotId(c)).ToList();

                    var availableSlots = Enumerable.Range(0, battleManager.BattleState.NumberOfSlots)
                        .Where(slot => !sonarMarkedSlots.Contains(slot))
                        .ToList();
                
                    if (availableSlots.Count > 0)
                    {
                        int targetSlot = availableSlots.Max();
                        SwapPositions(plannedSlots, amalgam, targetSlot);
                    }
                }
            }
        }
        
        // Plans lightbringer into the slot just before amalgamate (amalgamate's slot minus one),
        // the adjacency that GetAttackFromCreature checks before using the boost. Nothing changes
        // when amalgamate is in slot 0.
        if (amalgam != null && lightbringer != null && !amalgamHasSpeedToken)
        {
            int amalgamSlot = plannedSlots[amalgam];
            int lightbringerSlot = plannedSlots[lightbringer];
            
            if (amalgamSlot != 0)
            {
                int targetSlot = amalgamSlot - 1;
                if (lightbringerSlot != targetSlot)
                {
                    SwapPositions(plannedSlots, lightbringer, targetSlot);
                }
            }
        }
        else if (creatures.Count >= 2)
        {
            // Picks two different indices into the creatures list, not slot numbers, and exchanges
            // those two creatures' planned slots.
            int fromSlot = UnityEngine.Random.Range(0, creatures.Count);
            int toSlot = fromSlot;
            while (toSlot == fromSlot)
            {
                toSlot = UnityEngine.Random.Range(0, creatures.Count);
            }
            
            CreatureInstance creature1 = creatures[fromSlot];
            CreatureInstance creature2 = creatures[toSlot];
            
            int creature1Slot = plannedSlots[creature1];
            int creature2Slot = plannedSlots[creature2];
            
            plannedSlots[creature1] = creature2Slot;
            plannedSlots[creature2] = creature1Slot;

            // The random swap can put amalgamate on a Sonar slot, so the same avoidance rule is
            // applied again.
            if (amalgam != null)
            {
                var sonarMarkedSlots = battleManager.BattleState.Player1State.BoardCreatures.Values.Where(c => 
                        c.TalentInstances.Any(t => t.TalentData == SonarTalent))
                    .Select(c => battleManager.BattleState.Player1State.GetCreatureSlotId(c)).ToList();
                if (sonarMarkedSlots.Contains(plannedSlots[amalgam]))
                {
                    var availableSlots = Enumerable.Range(0, battleManager.BattleState.NumberOfSlots)
                        .Where(slot => !sonarMarkedSlots.Contains(slot))
                        .ToList();
                
                    if (availableSlots.Count > 0)
                    {
                        int targetSlot = availableSlots.Max();
                        SwapPositions(plannedSlots, amalgam, targetSlot);
                    }
                }
            }
        }
        
        await UniTask.Delay(200);
        
        // Now move cards simultaneously to their final positions
        foreach (CreatureInstance creature in creatures)
        {
            int currentSlot = battleManager.BattleState.Player2State.GetCreatureSlotId(creature);
            int plannedSlot = plannedSlots[creature];
            
            if (currentSlot != plannedSlot)
            {
                // Moves are requested one after another with no wait between them, so they play
                // out together.
                DecisionManager.Instance.RequestCardMove(creature, plannedSlot);
            }
        }
        
        // Waits for the moves to settle and for any dialogue box to stay hidden for 300 ms.
        await UniTask.Delay(400);
        await HasDialogueBoxBeenHiddenForLong(300);
    }
    
    /// <summary>
    /// Moves cardToMove to targetSlot in the plan. If another creature was planned there, it takes
    /// cardToMove's old slot, so the plan never gains a second creature on one slot. Example: with
    /// A at 0 and B at 2, moving A to 2 leaves B at 0.
    /// </summary>
    private void SwapPositions(Dictionary<CreatureInstance, int> plannedSlots, CreatureInstance cardToMove, int targetSlot)
    {
        // Find if there's a card in the target slot
        CreatureInstance cardInTargetSlot = null;
        foreach (var kvp in plannedSlots)
        {
            if (kvp.Value == targetSlot && kvp.Key != cardToMove)
            {
                cardInTargetSlot = kvp.Key;
                break;
            }
        }
        
        if (cardInTargetSlot != null)
        {
            // Swap the positions
            int cardToMoveSlot = plannedSlots[cardToMove];
            // The old slot is read before cardToMove is overwritten below; reversing these steps
            // would give the other creature the target slot.
            plannedSlots[cardInTargetSlot] = cardToMoveSlot;
        }
        
        // Set the new target slot for the card
        plannedSlots[cardToMove] = targetSlot;
    }
    
    /// <summary>
    /// Builds a plan of item-to-creature pairs from four rules applied in order, then uses each
    /// item through the enemy inventory display, with pauses so the animations can be seen.
    /// </summary>
    private async Task UseItems()
    {
        var creatures = new List<CreatureInstance>(battleManager.BattleState.Player2State.BoardCreatures.Values);

        Dictionary<ItemInstance, CreatureInstance> itemsToUse = new();

        // Collects the enemy's items that match itemPredicate, then walks the creatures in order
        // and gives the next remaining item to each creature that passes creaturePredicate, until
        // the items run out. Each item is used once, but one creature can receive items from
        // several rules.
        void TryAssignItemUsage(Func<CreatureInstance, bool> creaturePredicate, Func<ItemInstance, bool> itemPredicate, Action<CreatureInstance, ItemInstance> onItemUsed = null) 
        {
            var itemOptions = battleManager.BattleState.Player2State.Items.Where(x => itemPredicate(x)).ToList();
            if (itemOptions.Count == 0)
            {
                return;
            }
            foreach (CreatureInstance creature in creatures)
            {
                if (creaturePredicate(creature))
                {
                    // FirstOrDefault yields null once every matching item has been handed out,
                    // which ends the loop.
                    ItemInstance item = itemOptions.FirstOrDefault();
                    if (item == null)
                    {
                        break;
                    }
                    itemsToUse.Add(item, creature);
                    onItemUsed?.Invoke(creature, item);
                    itemOptions.Remove(item);
                }
            }
        }

        
        // refresh spent limited-use attacks
        TryAssignItemUsage(
            creaturePredicate: creature => creature.AttackInstances.Any(x => x.IsLimitedUse && x.CurrentNumberOfUses == 0),
            itemPredicate: item => item.ItemEffect is RefreshLimitedUseItemEffect
        );
        // if creature has 2 poison, use venom cure
        TryAssignItemUsage(
            creaturePredicate: creature => creature.TokenInstances.Where(x=>x.TokenData==ConstantsManager.BattleConfig.poisonToken).Sum(x=>x.Amount) >= 2 && AttackLessThanHp(creature),
            itemPredicate: item => item.ItemEffect is EssenceItemEffect && (item.ItemEffect as EssenceItemEffect)?.talentToInfuse?.TalentData == venomCureTalent
        );
        // if creature has many negative tokens or is asleep, use cure item
        TryAssignItemUsage(
            creaturePredicate: creature =>
            {
                // Example: non-situational negative tokens totalling 6, with 3 poison and the
                // venom cure talent, give 6 − 3 = 3, which is below 5, so no cure. A sleep token
                // adds 99, so sleep alone is enough to pass.
                int poisonAmount = creature.TokenInstances.Where(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative && !token.IsSituational).Sum(token => token.Amount);
                if (creature.TalentInstances.Any(t=>t.TalentData==venomCureTalent)) //negate venom
                {
                    poisonAmount -= creature.TokenInstances.Where(token => token.TokenData == ConstantsManager.BattleConfig.poisonToken).Sum(token => token.Amount);
                }
                if (creature.TokenInstances.Any(t => t.TokenData == ConstantsManager.BattleConfig.sleepToken))
                {
                    poisonAmount += 99; // this treats sleep as poison
                }
                return poisonAmount >= 5;
            },
            itemPredicate: item => item.ItemEffect is CureItemEffect
        );
        // if creature has < half hp and food, use food
        TryAssignItemUsage(
            creaturePredicate: creature => HpPercentage(creature) <= 0.5f,
            itemPredicate: item => item.ItemEffect is FoodItemEffect
        );
        
        
        // if there are items to use, do stuff
        if (itemsToUse.Count == 0)
        {
            return;
        }
        
        // loop:
        // - show inventory of player 2
        // - wait for it to expand
        // - use the item
        // - wait for the animation to have time elapsed
        foreach (var itemAndTarget in itemsToUse)
        {
            // For each planned use: open the enemy inventory, wait 500 ms in total, force-use the
            // item on its creature, then wait 600 ms for the animation. A final 1 s pause follows
            // all the uses.
            InventoryDisplayManager.EnemyInstance.ShowInventory();
            await UniTask.Delay(250);
            {
                await UniTask.Delay(250);
                await InventoryDisplayManager.EnemyInstance.ForceUseItemOnCreature(itemAndTarget.Key, itemAndTarget.Value, false);
            }
            await UniTask.Delay(600);
        }
        await UniTask.Delay(1000);
    }
    
    /// <summary>
    /// Polls every 10 ms, adding 10 to a counter while no dialogue box is shown and resetting it to
    /// 0 whenever one is. It returns true once the counter reaches requiredDurationMs; with the
    /// default of 400, that takes 40 hidden polls in a row. It never returns false and simply keeps
    /// waiting.
    /// </summary>
    private async Task<bool> HasDialogueBoxBeenHiddenForLong(int requiredDurationMs=400)
    {
        int elapsedMs = 0;
        while (true)
        {
            if (!DialogueBoxManager.Instance.IsDialogueBoxShown)
            {
                elapsedMs += 10;
                if (elapsedMs >= requiredDurationMs)
                {
                    return true;
                }
            }
            else
            {
                elapsedMs = 0;
            }

            await UniTask.Delay(10);
        }
    }
      
    /// <summary>
    /// Selects an attack for each enemy board creature, with 400 ms between them. An exception for
    /// one creature is logged and the rest still get their attacks.
    /// </summary>
    private async Task SelectMoves()
    {
        var creaturesToSelect = battleManager.BattleState.Player2State.BoardCreatures;
        foreach (var (slotId, creature) in creaturesToSelect)
        {
            try
            {
                SelectAttackForCreature(creature);
                await UniTask.Delay(400);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error selecting attack for creature {creature.CardName}: {e}");
            }
        }
    }

    
    /// <summary>
    /// Respects EnemyAI's IsAllowedToSelectAttack and does nothing when no attack is chosen.
    /// </summary>
    public void SelectAttackForCreature(CreatureInstance creature)
    {
        if (!enemyAI.IsAllowedToSelectAttack(creature))
        {
            return;
        }
        AttackInstance attackToUse = GetAttackFromCreature(creature);
        
        if (attackToUse == null)
        {
            return;
        }
        
        enemyAI.ForceSelectAttackForCreature(creature, attackToUse);
    
    }

    /// <summary>
    /// Applies per-creature rules for the boss's known cards. Any card without a rule, or whose
    /// rule does not return, falls through to the AIController's default choice at the end.
    /// </summary>
    private AttackInstance GetAttackFromCreature(CreatureInstance creature)
    {
        if (creature.CreatureData == amalgamate)
        {
            List<AttackInstance> allowedAttacks = new List<AttackInstance>();
            

            // Limited use attacks with remaining uses that can be selected
            List<AttackInstance> availableLimitedUseAttacks = creature.AttackInstances.Where(x => 
                x.IsLimitedUse && x.CurrentNumberOfUses > 0 && x.CanBeSelected).ToList();
            
            // If there are usable limited-use attacks, they are offered to AIController as the
            // allowed list when the player has exactly one board creature; otherwise one of them
            // is picked at random. When none are usable, an empty list is passed to AIController.
            if (availableLimitedUseAttacks.Count > 0 && battleManager.BattleState.Player1State.BoardCreatures.Count == 1)
            {
                allowedAttacks.AddRange(availableLimitedUseAttacks);
            }
            else if (availableLimitedUseAttacks.Count > 0)
            {
                return availableLimitedUseAttacks.GetRandomElement();
            }
            return creature.AIController?.GetAttackToUse(allowedAttacks);
        }

        if (creature.CreatureData == cognivil)
        {
            // cognivil uses sprintingTackleMove whenever it can be selected; otherwise it gets the
            // default choice.
            AttackInstance tackle = creature.AttackInstances.FirstOrDefault(x => x.AttackData == sprintingTackleMove && x.CanBeSelected);
            if (tackle != null)
            {
                return tackle;
            }
        }
        
        if (creature.CreatureData == lightbringer)
        {
            AttackInstance boost = creature.AttackInstances.FirstOrDefault(x => x.AttackEffect is BoostToTheRightAttackEffect && x.CanBeSelected);
            // True when amalgamate sits in the slot directly after lightbringer (lightbringer's
            // slot plus one), the layout MoveCards tries to build.
            bool amalgamInFront = battleManager.BattleState.Player2State.BoardCreatures.Values.Any(x => x.CreatureData == amalgamate && battleManager.BattleState.Player2State.GetCreatureSlotId(x) == battleManager.BattleState.Player2State.GetCreatureSlotId(creature) + 1);
            
            var amalgam = battleManager.BattleState.Player2State.BoardCreatures.Values.FirstOrDefault(x => x.CreatureData == amalgamate);
            // Six or more speed tokens in total on amalgamate count as enough, so lightbringer
            // stops forcing the boost.
            bool shouldUpdateAmalgam = amalgam!=null && 
                amalgam.TokenInstances.Where(x=>x.TokenData==ConstantsManager.BattleConfig.speedToken).Sum(x=>x.Amount) >= 6;
            
            
            // The boost is chosen while amalgamate is right after lightbringer and below six
            // speed. If the boost cannot be selected, control falls through to the default choice.
            if (amalgamInFront && !shouldUpdateAmalgam)
            {
                if (boost != null)
                {
                    return boost;
                }
            }
            else
            {
                var allowedAttacks = new List<AttackInstance>();
                if (boost != null)
                {
                    allowedAttacks.Add(boost);
                }
                // Otherwise, AIController chooses among the boost (if selectable) and the
                // Standard-type moves. When that list holds as many entries as the creature has
                // attacks, it is cleared before being passed.
                var normalMoves = creature.AttackInstances.Where(x => x.MoveType == AttackScriptableObject.AttackType.Standard).ToList();
                
                allowedAttacks.AddRange(normalMoves);
                if (allowedAttacks.Count == creature.AttackInstances.Count)
                {
                    allowedAttacks.Clear();
                }
                return creature.AIController?.GetAttackToUse(allowedAttacks);
            }
        }
        if (creature.CreatureData == specimen)
        {
            int slotId = battleManager.BattleState.Player2State.GetCreatureSlotId(creature);
            AttackInstance cure = creature.AttackInstances.FirstOrDefault(x=>x.AttackEffect is CureAttackEffect && x.CanBeSelected);
            // In the front slot, with a selectable cure and every enemy creature (specimen
            // included) at full health, the AIController is given the cure as its only allowed
            // attack.
            if (slotId == 0 && cure != null)
            {
                bool shouldCure = true;
                foreach (var teammate in battleManager.BattleState.Player2State.BoardCreatures.Values)
                {
                    if (teammate.CurrentHealth < teammate.MaxHealth)
                    {
                        shouldCure = false;
                        break;
                    }
                }
                if (shouldCure)
                {
                    return creature.AIController?.GetAttackToUse(new List<AttackInstance>() { cure });
                }
            }
            // Sums missing health over the enemy board. Example: teammates missing 4 and 2 health
            // give 6, so the cure is chosen directly.
            int healingNeeded = 0;
            foreach (var teammate in battleManager.BattleState.Player2State.BoardCreatures.Values)
            {
                healingNeeded += teammate.MaxHealth - teammate.CurrentHealth;
            }

            if (healingNeeded >= 6 && cure != null)
            {
                return cure;
            }
            // When no cure is picked, specimen's AIController gets a 0.5 chance of selecting
            // another attack before the default choice is made.
            creature.AIController.ChanceOfSelectingOtherAttack = .5f;
        }
        return creature.AIController?.GetAttackToUse();
    }
    

    /// <summary>
    /// Shows the text in the dialogue box under the boss's localized display name and awaits it,
    /// which lets callers play messages one at a time.
    /// </summary>
    private async Task ShowPlayerDialogue(string text)
    {
        await DialogueBoxManager.Instance.ShowDialogueBoxWithText(text, true, bossDisplayName.GetLocalizedString());
    }

    /// <summary>
    /// Returns false when the difficulty's syringeInfuseDamage meets or exceeds current health, so
    /// the venom cure rule skips that creature. Example: damage 3 and health 3 give false.
    /// </summary>
    private bool AttackLessThanHp(CreatureInstance creature)
    {
        if (DifficultyConfig.CurrentDifficulty.syringeInfuseDamage >= creature.CurrentHealth)
        {
            return false;
        }
        return true;
    }
    
    private float HpPercentage(CreatureInstance creature)
    {
        // The float cast avoids integer division: 4 of 10 health gives 0.4 rather than 0, which
        // the food rule compares against 0.5.
        return (float)creature.CurrentHealth / creature.MaxHealth;
    }
}
