/*
 * Runs a two-player creature card battle in Unity. Update polls both players' states to start the
 * battle once and then to start each turn. A turn resolves each lane's pending attacks in slot
 * order, and FinishTurn then draws a card, refills the enemy board and checks whether the battle
 * is over. Damage, healing, tokens, board placement, retreats, items and taming are applied
 * through public methods here, which run the matching trigger interfaces collected from creatures,
 * tokens, talents and items and record each step in BattleState.BattleHistory. Modifier lists are
 * rebuilt every frame after the update triggers run, and a few shared fields let a simultaneous
 * exchange delay deaths until both attacks have landed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

// This class is used to keep track of the state of the battle and to manage the flow of the battle,
// Also it's the unique way to alter the battle state. Whenever you change something in the battle state, you should do it through his class
public class BattleManager : MonoBehaviour
{
    public BoardDisplayManager boardDisplayManager;
    public BattleConfigScriptableObject battleConfig;
    public CardSelectionMenu cardSelectionMenu;
    /// <summary>
    /// Player 1's creatures show their attack bar on the first displayer and player 2's on the
    /// second, as chosen in ShowCreatureBarAttack.
    /// </summary>
    [SerializeField] private FullscreenCreatureBarDisplayer fullscreenCreatureBarDisplayer;
    [SerializeField] private FullscreenCreatureBarDisplayer fullscreenCreatureBarDisplayer2;
    public LocalizedString drawPileTitle;
    public LocalizedString discardPileTitle;
    
    /// <summary>
    /// Both values are read from battleConfig on every access. The draw count sets the opening hand
    /// size in DrawInitialCards, and the hand cap stops DrawCardToHandInternal from adding a card.
    /// </summary>
    public int NumberOfCardsToDraw => battleConfig.numberOfCardsToDraw;
    public int MaxCardsInHand => battleConfig.maxCardsInHand;
    /// <summary>
    /// Static, so every BattleManager shares it. Awake reads it to size BattleState and the board
    /// display, and StartTurn loops over this many lanes.
    /// </summary>
    public static int MaxNumberOfSlots { get; set; } = 3;
    
    /// <summary>
    /// Starts true. StartTurn sets it to false, and it becomes true again only at the end of
    /// CheckBattleEnd, so it reads false while a turn's outcome is still being settled.
    /// </summary>
    public bool HasCheckedForBattleEnd { get; private set; } = true;
    public BattleState BattleState { get; private set; }
    /// <summary>
    /// These lists are reused and refilled rather than reallocated each frame. The three modifier
    /// lists are exposed through the CurrentFrame properties further down.
    /// </summary>
    private List<IUpdateTrigger> currentFrameUpdateTriggers = new();
    private List<CreatureInstance> currentFrameBoardCreatures = new();
    private List<IAttackDamageModifier> currentFrameAttackDamageModifiers = new();
    private List<IAttackSelectionBlockerModifier> currentFrameAttackSelectionBlockerModifiers = new();
    private List<ITokenAmountModifier> currentFrameTokenAmountModifiers = new();

    /// <summary>
    /// Default and PremoveDecisions are aliases with the same value as WaitingForPlayers, so all
    /// three compare equal. Update starts a turn only while Progress holds this value.
    /// </summary>
    public enum BattleProgress
    {
        WaitingForPlayers,
        Default = WaitingForPlayers,
        PremoveDecisions = WaitingForPlayers,
        TurnInProgress,
        BattleEnded
    }
    public BattleProgress Progress { get; set; }
    public bool IsTurnInProgress => Progress == BattleProgress.TurnInProgress;
    public bool HasBattleStarted { get; private set; }
    /// <summary>
    /// Toggled with the 5 key in the editor. While it is true, Update skips both the update
    /// triggers and the modifier cache refresh.
    /// </summary>
    private bool debugStopUpdate;
    
    /// <summary>
    /// Static placement, retreat and item-use flags. StartBattle resets them to false at the start
    /// of each battle.
    /// </summary>
    public static bool IsPlacingCard = false;
    public static bool IsRetreatingCard = false;
    public static bool IsUsingItem = false;
    /// <summary>
    /// These are true only while ShowDrawPile or ShowDiscardPile waits on the card menu.
    /// </summary>
    public static bool IsDrawPileShown { get; private set; }
    public static bool IsDiscardPileShown { get; private set; }
    
    /// <summary>
    /// When one of the async hooks is null, a completed task is awaited in its place, so callers
    /// don't need to check for listeners.
    /// </summary>
    public Func<Task> OnBattleStartedAsync;
    public Action OnFinishTurn;
    public Func<Task> OnFinishTurnAsync;
    
    public Action<CreatureInstance> OnPlaceCreature;
    public Action OnEnemyTriesToPlaceCardToBoard;
    public Action OnUndo;
    public Action OnRetreat;
    public Action<CreatureInstance, AttackInstance> OnMoveRemovedFromCreature;
    /// <summary>
    /// Awaited by OnCreatureKilled after all IKillTrigger triggers have run.
    /// </summary>
    public Func<(CreatureInstance, DamageContext), Task> OnKillAsync;
    
    /// <summary>
    /// Undo history. Taming, placing and retreating only TryPeek the top snapshot to write metadata
    /// about the action; none of them pushes a snapshot.
    /// </summary>
    public Stack<BattleState.BattleStateSnapshot> BattleStateSnapshots = new Stack<BattleState.BattleStateSnapshot>();
    public Stack<BattleState.BattleStateSnapshot> UndidBattleStateSnapshots = new Stack<BattleState.BattleStateSnapshot>();
    /// <summary>
    /// Every item spent on a failed tame is appended here. Nothing in this class ever removes them.
    /// </summary>
    public List<ItemInstance> ItemsUsedInFailedTamingAttempts = new List<ItemInstance>();

    /// <summary>
    /// A dialogue line paired with its optional source. Equality uses both fields, which is what
    /// the noDuplicates options on the message methods compare.
    /// </summary>
    public struct EffectMessage
    {
        public string message;
        public IEffectSource source;

        public EffectMessage(string message, IEffectSource source)
        {
            this.message = message;
            this.source = source;
        }

        /// <summary>
        /// Combines the hashes of the same two fields that Equals compares, so equal messages hash
        /// alike in the per-turn sets.
        /// </summary>
        public override int GetHashCode()
        {
            return message.GetHashCode() + source.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return message == ((EffectMessage)obj).message && source == ((EffectMessage)obj).source;
        }
    }

    /// <summary>
    /// A first-in, first-out queue that DisplayQueuedMessages empties after each used move and at
    /// the end of each turn.
    /// </summary>
    private readonly Queue<EffectMessage> messagesToDisplayAfterCurrentAttackSequence = new Queue<EffectMessage>();
    /// <summary>
    /// Keyed by TurnCount. Each set holds the messages already shown that turn, so a noDuplicates
    /// message appears at most once per turn but can appear again on a later turn.
    /// </summary>
    private readonly Dictionary<int, HashSet<EffectMessage>> messagesDisplayedInBetweenTurns = new Dictionary<int, HashSet<EffectMessage>>();


    
    /// <summary>
    /// BattleState is created here, before the first Update. The pile flags are static and would
    /// otherwise keep their values from an earlier battle, so they are reset.
    /// </summary>
    private void Awake()
    {
        BattleState = new BattleState(this, MaxNumberOfSlots);
        boardDisplayManager.MaxNumberOfSlots = MaxNumberOfSlots;
        IsDiscardPileShown = false;
        IsDrawPileShown = false;
    }

    /// <summary>
    /// Polled every frame. Because it is async void, each frame's call resumes on its own after an
    /// await, so calls from several frames can be in flight at once. The start guards below work
    /// because StartBattle and StartTurn change the guarded state before their first await.
    /// </summary>
    private async void Update()
    {
        // DrawInitialCards sets HasBattleStarted synchronously inside StartBattle, so this
        // condition fires only once.
        if (!HasBattleStarted && BattleState.Player1State.initialized && BattleState.Player2State.initialized)
            StartBattle();
        // StartTurn sets Progress to TurnInProgress before it awaits anything, so the same
        // finished selections can't start a second turn. FinishTurn later clears both
        // finishedTurnSelection flags.
        if (Progress == BattleProgress.WaitingForPlayers && BattleState.Player1State.finishedTurnSelection && BattleState.Player2State.finishedTurnSelection)
            StartTurn();
        
        // If player 1 has no creatures on the board and an empty hand, one card is drawn after
        // half a second, as long as any card is left in the draw or discard pile. An empty draw
        // pile is first refilled from the discard pile.
        if (HasBattleStarted && BattleState.Player1State.BoardCreatures.Count == 0 && BattleState.Player1State.Hand.Count == 0)
        {
            if (BattleState.Player1State.DrawPile.Count > 0 || BattleState.Player1State.DiscardPile.Count > 0)
            {
                await UniTask.Delay(500);
                _ = DrawCardsForPlayer(1);
            }
        }

        if (!debugStopUpdate)
        {
            // The update triggers run before the caches are refreshed, so the modifiers read
            // during the rest of the frame include any changes those triggers made.
            await RunUpdateTriggers();
            
            RefreshCachedModifiers();
        }
        
        // U in the editor, or U while F1 is held, runs the end-battle triggers and opens the
        // victory panel directly, without going through CheckBattleEnd.
        if (Input.GetKeyDown(KeyCode.U) && Application.isEditor || Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.F1))
        {
            // win the battle
            await OnEndBattle();
            WinBattle();
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha5) && Application.isEditor)
        {
            debugStopUpdate = !debugStopUpdate;
            Debug.Log($"Update stopped: {debugStopUpdate}");
        }
    }

    /// <summary>
    /// Player 1's entries are listed in reverse dictionary order, and player 2's in stored order.
    /// </summary>
    private void PrintBoardCreatures()
    {
        string debug = "";
        debug += "Player 1 Board Creatures:\n";
        foreach (var x in BattleState.Player1State.BoardCreatures.Reverse().ToList())
        {
            debug += $"{x.Key}: {x.Value.CardName} ";
        }
        debug += "\n";
        debug += "Player 2 Board Creatures:";
        foreach (var x in BattleState.Player2State.BoardCreatures)
        {
            debug += $"{x.Key}: {x.Value.CardName} ";
        }
        Debug.Log(debug);
    }

    /// <summary>
    /// Applies the decision to BattleState at once. Nothing is queued or checked here.
    /// </summary>
    public void AddInstantaneousDecision(AbstractDecision decision)
    {
        decision.ApplyDecision(BattleState);
    }
    
    /// <summary>
    /// Runs in this order: refresh the enemy counter, draw the opening hand (which sets
    /// HasBattleStarted), clear the interaction flags, load both inventories, await
    /// OnBattleStartedAsync, then run IBattleStart on creatures on and off the board and on items.
    /// Those last calls are started through List.ForEach with async lambdas, so StartBattle doesn't
    /// wait for them.
    /// </summary>
    private async void StartBattle()
    {
        boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
        DrawInitialCards();
        IsPlacingCard = false;
        IsRetreatingCard = false;
        IsUsingItem = false;
        InventoryDisplayManager.MainInstance.LoadItems(BattleState.Player1State.Items);
        InventoryDisplayManager.EnemyInstance.LoadItems(BattleState.Player2State.Items);
        await (OnBattleStartedAsync?.Invoke() ?? Task.CompletedTask);
        GetAllTriggersEvenOutsideOfBoard<IBattleStart>().ForEach(async x => await x.OnBattleStart(BattleState));
    }
    
    /// <summary>
    /// Resolves one turn lane by lane, from slot 0 up. For each lane it pairs the pending attack of
    /// player 1's creature in that slot with player 2's, orders the two with CompareAttackPriority,
    /// runs them, and then hands off to FinishTurn.
    /// </summary>
    private async void StartTurn()
    {
        UndoButtonDisplayer.Instance.ActionPerformedThisTurn = false;
        HasCheckedForBattleEnd = false;
        Progress = BattleProgress.TurnInProgress;
        boardDisplayManager.isTurnInProgress = true;
        // Both players' pending attacks are collected once, before any lane runs. Creatures that
        // die or leave the board during earlier lanes are filtered out later by
        // CanAttackBeExecuted.
        List<AttackInstance> attackInstances = GetPendingAttackInstances();
        
        await UniTask.Delay(500);

        for (int i = 0; i < MaxNumberOfSlots; i++)
        {
            // Attacks are matched by the creature currently in slot i. An empty lane, or a
            // creature with no pending attack, gives null, and if an owner has several pending
            // attacks only the first one is used.
            var current1Attack = attackInstances.Where(x => BattleState.Player1State.GetCreatureAtSlotId(i) == x.Owner).FirstOrDefault();
            var current2Attack = attackInstances.Where(x => BattleState.Player2State.GetCreatureAtSlotId(i) == x.Owner).FirstOrDefault();

            AttackPriority attackPriority;
            attackPriority = CompareAttackPriority(current1Attack, current2Attack);

            // While any board creature can use the reverse world talent, First and Second swap.
            // For example, a faster player 1 creature that would go first now goes second, and a
            // Simultaneous result stays Simultaneous.
            if (ConstantsManager.BattleConfig.reverseWorldTalent != null && BattleState.GetAllBoardCreatures().Any(x => x.TalentInstances.Any(t => t.CanUseTalent && t.TalentData == ConstantsManager.BattleConfig.reverseWorldTalent))) // in event of the talent reverse world being used
            {
                attackPriority = attackPriority switch
                {
                    AttackPriority.First => AttackPriority.Second,
                    AttackPriority.Second => AttackPriority.First,
                    _ => AttackPriority.Simultaneous
                };
            }
            
            AttackInstance firstAttack;
            AttackInstance secondAttack;

            // A Simultaneous result ends up in the last branch with player 2's attack first. That
            // order only matters when the tie can't run as a simultaneous exchange because one
            // side can't attack.
            if (attackPriority == AttackPriority.First)
            {
                firstAttack = current1Attack;
                secondAttack = current2Attack;
            }
            else if (attackPriority == AttackPriority.Second)
            {
                firstAttack = current2Attack;
                secondAttack = current1Attack;
            }
            else
            {
                firstAttack = current2Attack;
                secondAttack = current1Attack;
            }

            // The lane is recorded in history even when neither side ends up attacking.
            BattleState.BattleHistory.RegisterPrepareLane(i, BattleState.Player1State.GetCreatureAtSlotId(i), BattleState.Player2State.GetCreatureAtSlotId(i));
            
            // A true simultaneous exchange needs both attacks to exist, both owners on their board
            // and outside the graveyard, and both attacks to pass the selection blocker check.
            if (attackPriority == AttackPriority.Simultaneous && CanAttackBeExecuted(current1Attack) && IsAllowedToExecuteAttack(current1Attack) && CanAttackBeExecuted(current2Attack) && IsAllowedToExecuteAttack(current2Attack))
            {
                // simultaneous attack
                await ExecuteSimultaneousAttacks(current1Attack, current2Attack);
            }
            else
            {
                // Each attack is checked again right before it runs, because the first attack may
                // have killed or moved the second attacker. A skipped attack isn't unselected
                // here, but FinishTurn unselects every pending attack.
                if (CanAttackBeExecuted(firstAttack))
                {
                    if (IsAllowedToExecuteAttack(firstAttack))
                    {
                        await ShowCreatureBarAttack(firstAttack);
                        await ExecuteAttack(firstAttack);
                        await OnAfterMoveUsed(firstAttack.Owner, firstAttack);
                    }
                    else
                    {
                        // A blocked attack is unselected without ever running.
                        SelectAttackDecision.UnselectAttack(BattleState, firstAttack);
                    }
                }
                
                if (CanAttackBeExecuted(secondAttack))
                {
                    if (IsAllowedToExecuteAttack(secondAttack))
                    {
                        await ShowCreatureBarAttack(secondAttack);
                        await ExecuteAttack(secondAttack);
                        await OnAfterMoveUsed(secondAttack.Owner, secondAttack);
                    }
                    else
                    {
                        SelectAttackDecision.UnselectAttack(BattleState, secondAttack);
                    }
                }
            }
        }

        Debug.Log($"Turn {BattleState.TurnCount} started");
        
        // FinishTurn is async void, so StartTurn returns as soon as FinishTurn reaches its first
        // await.
        FinishTurn();
    }

    /// <summary>
    /// Returns false for null, for an owner in the graveyard, or for an owner that is off its
    /// board. A creature at zero health that is still on the board, such as one whose death is
    /// being delayed during a simultaneous exchange, still passes.
    /// </summary>
    private bool CanAttackBeExecuted(AttackInstance attack)
    {
        if (attack == null)
            return false;
        
        var state = BattleState.GetCreaturePlayerState(attack.Owner);
        
        if (state.Graveyard.Contains(attack.Owner))
            return false;
        
        if (!BattleState.GetCreaturePlayerState(attack.Owner).IsCreatureOnTheBoard(attack.Owner))
            return false;
        
        return true;
    }
    
    /// <summary>
    /// Selection blockers are refreshed first, so CanBeSelected is judged against the board as
    /// earlier lanes left it rather than the state cached at the start of the frame.
    /// </summary>
    private bool IsAllowedToExecuteAttack(AttackInstance attack)
    {
        if (attack == null)
            return false;
        
        RefreshAttackSelectionBlockerModifiers();
        
        if (!attack.CanBeSelected)
            return false;
        
        return true;
    }

    /// <summary>
    /// During a simultaneous exchange both bars appear together, and null is passed instead of the
    /// attack. Otherwise the bar shows the attack itself.
    /// </summary>
    private async Task ShowCreatureBarAttack(AttackInstance attack)
    {
        var isCreatureFromPlayer1 = BattleState.IsCreatureFromPlayer1(attack.Owner);
        AttackInstance attackToDisplay = isSimultaneousAttackInProgress ? null : attack;
        if (isCreatureFromPlayer1)
            await fullscreenCreatureBarDisplayer.ShowCreatureAttackBarAndWait(attack.Owner, attackToDisplay, !isCreatureFromPlayer1);
        else
            await fullscreenCreatureBarDisplayer2.ShowCreatureAttackBarAndWait(attack.Owner, attackToDisplay, !isCreatureFromPlayer1);
    }

    /// <summary>
    /// Checks again whether the attack can run, because ExecuteSimultaneousAttacks calls this
    /// without checking first. An exception from the attack effect is logged and the method goes
    /// on.
    /// </summary>
    private async Task ExecuteAttack(AttackInstance attack)
    {
        if (!CanAttackBeExecuted(attack))
            return;
        
        SoundsManager.PlayVoiceSound(attack.Owner.CreatureData.AttackStartSound);
        // The simultaneous flag is passed along so the history can mark both moves as part of the
        // same exchange.
        BattleState.BattleHistory.RegisterMoveUsed(attack, isSimultaneousAttackInProgress);

        var targetPosition = GetAttackTargetPosition(attack);
        
        try
        {
            await attack.AttackEffect.UseAttack(targetPosition);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error while executing attack {attack.AttackName} from {attack.Owner.CardName}: {e.Message} {e.StackTrace}");
        }
            
        // If the attacker is at zero health or below after its own attack, it returns without
        // unselecting the attack. Otherwise the attack is unselected once used.
        if (attack.Owner.CurrentHealth <= 0)
        {
            return;
        }

        SelectAttackDecision.UnselectAttack(BattleState, attack);
    }

    /// <summary>
    /// Aims at the opposing side's slot with the same id; for example, player 1's slot 2 targets
    /// player 2's slot 2. If that slot is empty it uses the closest occupied position, and if there
    /// is none it returns the empty position unchanged.
    /// </summary>
    private BattlePosition GetAttackTargetPosition(AttackInstance attack)
    {
        var isCreatureFromPlayer1 = BattleState.IsCreatureFromPlayer1(attack.Owner);
        var slotId = BattleState.GetCreaturePlayerState(attack.Owner).GetCreatureSlotId(attack.Owner);
        var targetPosition = new BattlePosition(BattleState, slotId, !isCreatureFromPlayer1);
        if (targetPosition.GetCreature() == null)
        {
            var closestPosition = BattleState.GetClosestPositionThatHasACreature(targetPosition);
            if (closestPosition != null)
                targetPosition = closestPosition;
        }
        return targetPosition;
    }
    
    /// <summary>
    /// State shared across one simultaneous exchange. The flag makes CheckForDeath delay the paired
    /// creatures' deaths, the pair identifies those creatures, and finalDamageBeforeDeath keeps the
    /// damage context that took each one to zero so its death can be processed with that context
    /// afterwards.
    /// </summary>
    bool isSimultaneousAttackInProgress;
    (CreatureInstance, CreatureInstance) simultaneousAttackPair;
    (DamageContext, DamageContext) finalDamageBeforeDeath;
    /// <summary>
    /// Player 2's attack runs before player 1's, but neither creature's death is processed while
    /// the flag is set. So a creature knocked to zero by the first attack stays on the board and
    /// still makes its own attack. Once both have landed, the flag is cleared, both creatures are
    /// checked for death together, and the after-move triggers run in the same order.
    /// </summary>
    private async Task ExecuteSimultaneousAttacks(AttackInstance attack1, AttackInstance attack2)
    {
        isSimultaneousAttackInProgress = true;
        simultaneousAttackPair = (attack1.Owner, attack2.Owner);
        await Task.WhenAll(ShowCreatureBarAttack(attack1), ShowCreatureBarAttack(attack2));
        await ExecuteAttack(attack2);
        await ExecuteAttack(attack1);
        isSimultaneousAttackInProgress = false;
        // Each check returns at once for a creature still above zero health, so only creatures
        // that were brought down are removed, each with its stored context.
        await Task.WhenAll(CheckForDeath(attack1.Owner, finalDamageBeforeDeath.Item1), CheckForDeath(attack2.Owner, finalDamageBeforeDeath.Item2));
        await OnAfterMoveUsed(attack2.Owner, attack2);
        await OnAfterMoveUsed(attack1.Owner, attack1);
    }

    /// <summary>
    /// Processes a death for a creature at zero health or below, in this order: before-death
    /// triggers, mark the context as a kill, remove the creature from its slot, add it to the
    /// graveyard, refresh the counter, play the death sound, run the kill triggers, and record it
    /// in history. A creature above zero returns immediately.
    /// </summary>
    private async Task CheckForDeath(CreatureInstance creature, DamageContext damageContext)
    {
        if (creature.CurrentHealth > 0)
            return;
        
        // While a simultaneous exchange is running, only the context is stored.
        // ExecuteSimultaneousAttacks calls this method again once the flag is cleared.
        if (isSimultaneousAttackInProgress && creature == simultaneousAttackPair.Item1)
        {
            finalDamageBeforeDeath.Item1 = damageContext;
            return;
        }
        if (isSimultaneousAttackInProgress && creature == simultaneousAttackPair.Item2)
        {
            finalDamageBeforeDeath.Item2 = damageContext;
            return;
        }
        
        await OnBeforeCreatureDies(creature, damageContext);
        damageContext.VictimWasKilled = true;
        await RemoveCardFromBoard(creature);
        BattleState.GetCreaturePlayerState(creature).Graveyard.Add(creature);
        
        boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
        
        SoundsManager.PlayVoiceSound(creature.CreatureData.DeathSound);
        
        await OnCreatureKilled(creature, damageContext);
            
        BattleState.BattleHistory.RegisterDeath(damageContext);
        
        // Achievement for killing the first boss in one turn
        if (BattleState.TurnCount == 0 && damageContext.victim.CreatureData == ConstantsManager.BossDataIndex.GetBossesInOrder()[0].mainBoss)
        {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.KillBossOneTurn);
        }
        
        // Inside a turn, FinishTurn refills the enemy board and checks for the end. Outside one,
        // nothing else does that, so it happens here after the pause.
        if (Progress != BattleProgress.TurnInProgress)
        {
            // if the creature died from something outside of a turn (e.g. a token) still display animation
            await UniTask.Delay(500);

            await EnemyPlaceCardsToBoard();
            CheckBattleEnd();
        }
    }

    /// <summary>
    /// Dead means being in the graveyard, not having zero health. A creature whose death is still
    /// delayed counts as alive here.
    /// </summary>
    private bool IsCreatureDead(CreatureInstance creature)
    {
        return creature.CurrentPlayerState.Graveyard.Contains(creature);
    }
    
    /// <summary>
    /// Player 1's attacks come first in the list, followed by player 2's.
    /// </summary>
    private List<AttackInstance> GetPendingAttackInstances()
    {
        return BattleState.Player1State.PendingAttacks.Concat(BattleState.Player2State.PendingAttacks).ToList();
    }
    
    private enum AttackPriority { First, Second, Simultaneous}
    /// <summary>
    /// A null a returns Second, even when b is also null, and lanes like that are later filtered
    /// out by CanAttackBeExecuted. A higher AttackPriority value goes first. Equal priorities fall
    /// back to owner speed: speeds 5 against 3 give First, 3 against 5 give Second, and equal
    /// speeds give Simultaneous.
    /// </summary>
    private static AttackPriority CompareAttackPriority(AttackInstance a, AttackInstance b)
    {
        if (a == null)
            return AttackPriority.Second;
        if (b == null)
            return AttackPriority.First;
        
        if (a.AttackPriority == b.AttackPriority)
        {
            if (a.Owner.Speed > b.Owner.Speed)
                return AttackPriority.First;
            if (a.Owner.Speed < b.Owner.Speed)
                return AttackPriority.Second;
            return AttackPriority.Simultaneous;
        }
        
        return a.AttackPriority > b.AttackPriority ? AttackPriority.First : AttackPriority.Second;
    }
    
    /// <summary>
    /// Clears both players' selections, records the end of turn, runs the end-turn triggers and
    /// queued messages, and then reopens selection. TurnCount is increased before the draw, so the
    /// draw seed uses the new turn number. The battle-end check comes last, after the draw and the
    /// enemy refill.
    /// </summary>
    private async void FinishTurn()
    {
        BattleState.Player1State.finishedTurnSelection = false;
        BattleState.Player2State.finishedTurnSelection = false;
        // Iterates over a copy of PendingAttacks, and the list is then cleared explicitly whatever
        // UnselectAttack did with it.
        BattleState.Player1State.PendingAttacks.ToList().ForEach(x => SelectAttackDecision.UnselectAttack(BattleState, x));
        BattleState.Player1State.PendingAttacks.Clear();
        BattleState.Player2State.PendingAttacks.ToList().ForEach(x => SelectAttackDecision.UnselectAttack(BattleState, x));
        BattleState.Player2State.PendingAttacks.Clear();
        
        BattleState.BattleHistory.RegisterEndOfTurn();
        
        await OnFinishTurnTrigger();
        await DisplayQueuedMessages();
        
        // From here on, Update may start a new turn as soon as both players finish selecting
        // again.
        Progress = BattleProgress.WaitingForPlayers;
        boardDisplayManager.isTurnInProgress = false;
        Debug.Log($"Turn {BattleState.TurnCount} finished");
        BattleState.TurnCount++;
        await GiveCardsToPlayersAfterFinishTurn();
        OnFinishTurn?.Invoke();
        await (OnFinishTurnAsync?.Invoke() ?? Task.CompletedTask);
        CheckBattleEnd();
    }
    
    /// <summary>
    /// Player 1 wins when player 2 has no cards left anywhere and player 1 either still has cards
    /// or has newly tamed creatures. For example, if both sides are empty after player 1 tamed the
    /// last enemy, that counts as a win. If boss phases remain, the next phase starts instead, and
    /// if player 1 alone is out of cards, the battle is lost.
    /// </summary>
    private async void CheckBattleEnd(bool checkBecauseOfTame = false)
    {
        if (IsPlayerDefeated(BattleState.Player2State) && (!IsPlayerDefeated(BattleState.Player1State) || BattleState.Player1State.NewlyTamedCreatures.Count > 0))
        {
            if (IsBossPhaseRemaining())
            {
                await StartNextPhase();
            }
            else
            {
                Debug.Log("Player 1 won");
                
                await OnEndBattle();

                WinBattle(checkBecauseOfTame);
            }
        }
        else if (IsPlayerDefeated(BattleState.Player1State))
        {
            Debug.Log("Player 2 won, you lose");
            
            await OnEndBattle();
            
            LoseBattle();
        }

        // Set only after any awaited ending or phase start has finished.
        HasCheckedForBattleEnd = true;
    }

    /// <summary>
    /// A player counts as defeated only when the draw pile, hand, discard pile and board are all
    /// empty. A single card anywhere keeps them in the battle.
    /// </summary>
    internal static bool IsPlayerDefeated(PlayerState playerState)
    {
        return playerState.DrawPile.Count == 0 && playerState.Hand.Count == 0 && playerState.DiscardPile.Count == 0 && playerState.BoardCreatures.Count == 0;
    }

    private bool IsBossPhaseRemaining()
    {
        return BattleState.Player2State.BossPhases.Count > 0;
    }
    
    /// <summary>
    /// Takes the first remaining phase, replaces player 2's draw pile with its creatures, places
    /// them on the board, and then shows the phase's start messages one by one. A null first entry
    /// makes it return without removing that entry.
    /// </summary>
    private async Task StartNextPhase()
    {
        if (BattleState.Player2State.BossPhases.Count == 0 || BattleState.Player2State.BossPhases[0] is null)
            return;
        
        var nextPhase = BattleState.Player2State.BossPhases[0];
        BattleState.Player2State.BossPhases.RemoveAt(0);
        BattleState.Player2State.SetDrawPile(nextPhase.creatures);
        boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
        
        await EnemyPlaceCardsToBoard();
        
        if (nextPhase.messagesOnPhaseStart != null)
        {
            foreach (var message in nextPhase.messagesOnPhaseStart)
            {
                await ShowEffectMessage(new EffectMessage(message.GetLocalizedString(), null));
            }
        }
    }

    /// <summary>
    /// Newly tamed creatures have their tokens cleared before the victory panel receives them. In
    /// the diary's final battle the end-of-run panel is shown instead. Setting BattleEnded stops
    /// Update from starting further turns.
    /// </summary>
    public void WinBattle(bool wonBecauseOfTame = false)
    {
        BattleState.Player1State.NewlyTamedCreatures.ForEach(x => x.ClearTokens());
        
        if (DiaryProgressionManager.Instance != null && DiaryProgressionManager.Instance.IsFinalBattle)
        {
            EndOfRunPanelDisplay.Instance.ShowEndOfRunPanel();
        }
        else
        {
            VictoryPanelDisplay.Instance.ShowVictoryPanel(BattleState.Player1State.NewlyTamedCreatures, BattleState);
        }
        
        Progress = BattleProgress.BattleEnded;
    }
    
    private void LoseBattle()
    {
        Progress = BattleProgress.BattleEnded;
        DefeatPanelDisplay.Instance.ShowDefeatPanel();
    }
    
    /// <summary>
    /// After half a second, player 1 draws one card and the enemy board is refilled. Player 2 never
    /// draws into a hand; its creatures go from the draw pile straight onto the board.
    /// </summary>
    private async Task GiveCardsToPlayersAfterFinishTurn()
    {
        await UniTask.Delay(500);

        await DrawCardsForPlayer(1);
        await EnemyPlaceCardsToBoard();
    }

    /// <summary>
    /// Allocates a new list on each call. Per-frame callers use the non-allocating overload with a
    /// cached list instead.
    /// </summary>
    public List<T> GetAllTriggersInBoard<T>(bool includeTokens = true, bool includeTalents = true, bool includeItems = false, bool canUseDisabledTalents = false) where T : class
    {
        List<T> triggers = new();
        GetAllTriggersInBoardNonAlloc<T>(ref triggers, includeTokens, includeTalents, includeItems, canUseDisabledTalents);
        return triggers;
    }

    /// <summary>
    /// Gathers T from each board creature according to the flags. When includeItems is set, it also
    /// adds both players' item effects that implement T, player 1's first. In endless boss mode,
    /// the generator's token modifier is added when T is assignable from ITokenModifier. A non-null
    /// output is cleared first, so the same list can be reused every frame.
    /// </summary>
    void GetAllTriggersInBoardNonAlloc<T>(ref List<T> output, bool includeTokens = true, bool includeTalents = true, bool includeItems = false, bool canUseDisabledTalents = false) where T : class
    {
        if (output == null)
            output = new List<T>();
        else
            output.Clear();

        foreach (var triggerOwner in BattleState.GetAllBoardCreatures())
        {
            output.AddRange(triggerOwner.GetTriggers<T>(includeTokens, includeTalents, canUseDisabledTalents));
        }

        if (includeItems)
        {
            foreach (var item in BattleState.Player1State.Items)
            {
                if (item.ItemEffect is T itemEffect)
                {
                    output.Add(itemEffect);
                }
            }

            foreach (var item in BattleState.Player2State.Items)
            {
                if (item.ItemEffect is T itemEffect)
                {
                    output.Add(itemEffect);
                }
            }
        }

        if (typeof(ITokenModifier).IsAssignableFrom(typeof(T)) && GameModeManager.CurrentRules.bossMode == GameRules.BossMode.Endless)
        {
            output.Add(EndlessModeGenerator.TokenModifier as T);
        }
    }

    /// <summary>
    /// Allocates a fresh list, which matters because the non-allocating version appends without
    /// clearing.
    /// </summary>
    public List<T> GetAllTriggersEvenOutsideOfBoard<T>() where T : class
    {
        List<T> triggers = new();
        GetAllTriggersEvenOutsideOfBoardNonAlloc(ref triggers);
        return triggers;
    }

    /// <summary>
    /// Always includes tokens and talents (disabled ones too) for every creature in BattleState,
    /// whether on the board or not, plus both players' item effects. The output isn't cleared, so
    /// callers must pass an empty list, and RunUpdateTriggers clears its cache before calling.
    /// </summary>
    public void GetAllTriggersEvenOutsideOfBoardNonAlloc<T>(ref List<T> output) where T : class
    {
        foreach (var triggerOwner in BattleState.GetAllCreaturesEvenOutsideOfBoard())
        {
            output.AddRange(triggerOwner.GetTriggers<T>(true, true, true));
        }
        foreach (var item in BattleState.Player1State.Items)
        {
            if (item.ItemEffect is T itemEffect)
            {
                output.Add(itemEffect);
            }
        }
        foreach (var item in BattleState.Player2State.Items)
        {
            if (item.ItemEffect is T itemEffect)
            {
                output.Add(itemEffect);
            }
        }
    }

    /// <summary>
    /// Triggers are sorted by descending Priority, so priorities 3, 10 and 1 run as 10, 3, 1. An
    /// exception from one trigger is logged and the remaining triggers still run.
    /// </summary>
    public async Task OnBeforeRetreatCreature(CreatureInstance retreatedCreature)
    {
        var triggers = GetAllTriggersInBoard<IBeforeRetreatTrigger>();
        triggers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnBeforeRetreat(retreatedCreature);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBeforeRetreat trigger: {e.ToString()}");
            }
        }
    }
    
    public async Task OnAfterRetreatCreature(CreatureInstance retreatedCreature, BattlePosition formerPosition)
    {
        var triggers = GetAllTriggersInBoard<IAfterRetreatTrigger>();
        // By the time RetreatCreature calls this, the creature has already left the board, so
        // board collection misses its own triggers and they are appended here.
        triggers.AddRange(retreatedCreature.GetTriggers<IAfterRetreatTrigger>());
        triggers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterRetreat(retreatedCreature, formerPosition);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterRetreat trigger: {e.ToString()}");
            }
        }
        OnRetreat?.Invoke();
    }

    /// <summary>
    /// Runs the before-attack triggers by descending Priority, then rolls for a critical hit. A
    /// roll at or below criticalHitChance adds criticalHitExtraDamage to this target's damage and
    /// queues the critical hit message; for example, with chance 0.1 and 3 extra damage, 5 damage
    /// becomes 8 about one time in ten. The roll is made once per target context.
    /// </summary>
    private async Task OnBeforeCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
    {
        if (creatureThatIsAttacking == null)
            return;
        var triggers = GetAllTriggersInBoard<IBeforeAttackTrigger>();
        triggers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnBeforeCreatureAttacks(creatureThatIsAttacking, damageContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBeforeCreatureAttacks trigger: {e.ToString()}");
            }
        }

        if (RandomManager.RandomFloat(0f, 1f) <= GameModeManager.CurrentRules.criticalHitChance)
        {
            damageContext.damageValue += GameModeManager.CurrentRules.criticalHitExtraDamage;

            var effect = new EffectMessage(ConstantsManager.BattleConfig.criticalHitMessage.GetLocalizedString(), damageContext.damageSource);
            AddMessageToShowAfterCurrentAttackSequence(effect);
        }
    }

    /// <summary>
    /// Sorted by descending BeforeReceiveDamagePriority. DamageCreature reads the victim, the
    /// cancellation flag and damageValue only after these triggers have run.
    /// </summary>
    public async Task OnBeforeCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext?.victim == null)
            return;
        
        var triggers = GetAllTriggersInBoard<IReceiveDamageTrigger>();
        triggers.Sort((x, y) => y.BeforeReceiveDamagePriority.CompareTo(x.BeforeReceiveDamagePriority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnBeforeReceivedDamage(damageContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBeforeReceivedDamage trigger: {e.ToString()}");
            }
        }
    }

    /// <summary>
    /// The after-damage triggers run in collection order, unsorted, unlike the before-damage
    /// triggers.
    /// </summary>
    public async Task OnAfterCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext?.victim == null)
            return;

        var triggers = GetAllTriggersInBoard<IReceiveDamageTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterReceivedDamage(damageContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterReceivedDamage trigger: {e.ToString()}");
            }
        }
    }

    /// <summary>
    /// Combines the board's end-turn triggers with any item effects from either player that
    /// implement IEndTurnTrigger, then sorts them all by descending Priority.
    /// </summary>
    public async Task OnFinishTurnTrigger()
    {
        var triggers = GetAllTriggersInBoard<IEndTurnTrigger>();
        foreach (var item in BattleState.Player1State.Items.Concat(BattleState.Player2State.Items))
        {
            if (item.ItemEffect is IEndTurnTrigger endTurnTrigger)
            {
                triggers.Add(endTurnTrigger);
            }
        }
        triggers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnEndTurn();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnEndTurn trigger: {e.ToString()} {e.StackTrace}");
            }
        }
    }

    public async Task OnCreaturePlayed(CreatureInstance creature)
    {
        var triggers = GetAllTriggersInBoard<ICreaturePlayedTrigger>();
        triggers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnCreaturePlayed(creature);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnCreaturePlayed trigger: {e.ToString()} {e.StackTrace}");
            }
        }
    }

    /// <summary>
    /// When called from CheckForDeath, the creature is already off the board and in the graveyard.
    /// OnKillAsync is awaited only after every IKillTrigger has run.
    /// </summary>
    public async Task OnCreatureKilled(CreatureInstance killedCreature, DamageContext damageContext)
    {
        var triggers = GetAllTriggersInBoard<IKillTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnKill(killedCreature, damageContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnKill trigger: {e.ToString()}");
            }
        }

        if (OnKillAsync != null)
            await OnKillAsync?.Invoke((killedCreature, damageContext));

        Debug.Log("Creature " + killedCreature.CardName + " was killed");
    }

    /// <summary>
    /// coupDeGrace is the damage context that brought the creature down. The triggers run while the
    /// creature is still on the board.
    /// </summary>
    public async Task OnBeforeCreatureDies(CreatureInstance creature, DamageContext coupDeGrace)
    {
        var triggers = GetAllTriggersInBoard<IDeathTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnBeforeDeath(creature, coupDeGrace);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBeforeDeath trigger: {e.ToString()} {e.StackTrace}");
            }
        }
    }

    public async Task OnAfterCreatureGetsHealed(HealContext healContext)
    {
        var triggers = GetAllTriggersInBoard<IHealTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterReceivedHeal(healContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterReceivedHeal trigger: {e.ToString()}");
            }
        }
    }

    /// <summary>
    /// Covers every creature and item. OnUpdate runs only for triggers whose owner is on the board,
    /// while OnUpdateEvenOutsideOfBoard runs for all of them. An exception skips the rest of that
    /// trigger's calls but not the other triggers.
    /// </summary>
    public async Task RunUpdateTriggers()
    {
        currentFrameUpdateTriggers.Clear();
        GetAllTriggersEvenOutsideOfBoardNonAlloc(ref currentFrameUpdateTriggers);
        foreach (var trigger in currentFrameUpdateTriggers)
        {
            try
            {
                if (IsUpdateTriggerOnActiveCreature(trigger))
                {
                    await trigger.OnUpdate();
                }
                await trigger.OnUpdateEvenOutsideOfBoard();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnUpdateEvenOutsideOfBoard trigger: {e.ToString()} {e.StackTrace}");
            }
        }
    }
    
    /// <summary>
    /// Items never count as active. Effects use EffectOwner and token effects use TokenOwner. Any
    /// other trigger type has no owner and returns false, as does an owner without a player state.
    /// </summary>
    internal static bool IsUpdateTriggerOnActiveCreature(IUpdateTrigger trigger)
    {
        if (trigger is ItemInstance) 
            return false;
        CreatureInstance creature = null;
        if (trigger is AbstractEffect effect)
            creature = effect.EffectOwner;
        else if (trigger is AbstractTokenEffect tokenEffect)
            creature = tokenEffect.TokenOwner;
        return creature?.CurrentPlayerState?.IsCreatureOnTheBoard(creature) == true;
    }

    /// <summary>
    /// After the after-move triggers, the queued messages are shown, so a critical hit message
    /// queued in OnBeforeCreatureAttacks appears once the move is done.
    /// </summary>
    public async Task OnAfterMoveUsed(CreatureInstance moveUser, AttackInstance move)
    {
        var triggers = GetAllTriggersInBoard<IAfterUseMoveTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterCreatureUsedMove(moveUser, move);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterCreatureUsedMove trigger: {e.ToString()}");
            }
        }
        await DisplayQueuedMessages();
    }
    
    public async Task OnTameTrigger(TameContext tameContext)
    {
        var triggers = GetAllTriggersInBoard<ITameTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnTameTrigger(tameContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnTameTrigger trigger: {e.ToString()}");
            }
        }
    }
    
    public async Task OnAfterAppliedTokenChange(TokenContext tokenContext)
    {
        var triggers = GetAllTriggersInBoard<IAfterAppliedTokenChangeTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterAppliedTokenChange(tokenContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterAppliedTokenChange trigger: {e.ToString()}");
            }
        }
    }
    
     public async Task OnBeforeAppliedTokenChange(TokenContext tokenContext)
    {
        var triggers = GetAllTriggersInBoard<IBeforeAppliedTokenChangeTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnBeforeAppliedTokenChange(tokenContext);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBeforeAppliedTokenChange trigger: {e.ToString()}");
            }
        }
    }

    /// <summary>
    /// Board end-battle triggers run first. Then IBattleEndOutsideOfBoard runs for every creature
    /// and item, on the board or not.
    /// </summary>
    public async Task OnEndBattle()
    {
        var triggers = GetAllTriggersInBoard<IEndBattleTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnEndBattle();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnEndBattle trigger: {e.ToString()}");
            }
        }

        var triggers2 = GetAllTriggersEvenOutsideOfBoard<IBattleEndOutsideOfBoard>();
        foreach (var trigger in triggers2)
        {
            try
            {
                await trigger.OnBattleEndOutsideOfBoard(BattleState);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnBattleEnd trigger: {e.ToString()} {e.StackTrace}");
            }
        }
    }

    public async Task OnAfterUseItem(ItemInstance itemInstance, CreatureInstance target)
    {
        var triggers = GetAllTriggersInBoard<IAfterUseItemTrigger>();
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnAfterItemUsed(target, itemInstance);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnAfterUseItem trigger: {e.ToString()}");
            }
        }
    }
    
    public async Task OnAfterUndo()
    {
        // Unlike most board collections, this call passes includeItems as true. OnUndo is raised
        // only after all the triggers have finished.
        var triggers = GetAllTriggersInBoard<IUndoTrigger>(true, true, true);
        foreach (var trigger in triggers)
        {
            try
            {
                await trigger.OnUndo();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while executing OnUndo trigger: {e.ToString()}");
            }
        }
        
        OnUndo?.Invoke();
    }

    /// <summary>
    /// Shows messages one at a time, waiting for each. A message queued while another is being
    /// shown is picked up by the same loop.
    /// </summary>
    private async Task DisplayQueuedMessages()
    {
        while (messagesToDisplayAfterCurrentAttackSequence.Count > 0)
        {
            EffectMessage effectMessage = messagesToDisplayAfterCurrentAttackSequence.Dequeue();
            await ShowEffectMessage(effectMessage);
        }
    }
    
    /// <summary>
    /// Talent enablement is refreshed first, so the modifier lists built next reflect which talents
    /// are currently usable.
    /// </summary>
    void RefreshCachedModifiers()
    {
        RefreshAllTalentEnablers();
        RefreshAttackDamageModifiers();
        RefreshAttackSelectionBlockerModifiers();
        RefreshTokenAmountModifiers();
    }

    /// <summary>
    /// Recomputes whether each board creature's talents are enabled, checked against the blocker
    /// list. A talent that is itself a blocker and ends up disabled is removed from the list, so it
    /// stops blocking the talents checked after it; the result can therefore depend on the order of
    /// creatures and talents. The talents are copied with ToArray before the loop.
    /// </summary>
    void RefreshAllTalentEnablers()
    {
        BattleState.GetAllBoardCreaturesNonAlloc(ref currentFrameBoardCreatures);
        var creatureTalents = currentFrameBoardCreatures.Select(x => x.TalentInstances);
        var blockers = GetAllTriggersInBoard<ITalentBlockerModifier>();
        foreach (var talents in creatureTalents)
        {
            foreach (var talent in talents.ToArray())
            {
                talent.RefreshAndCheckIsTalentEnabled(blockers);
                if (!talent.CanUseTalent)
                {
                    if (talent.TalentEffect is ITalentBlockerModifier blocker)
                        blockers.Remove(blocker);
                }
            }
        }
    }
    void RefreshAttackDamageModifiers()
    {
        GetAllTriggersInBoardNonAlloc(ref currentFrameAttackDamageModifiers);
    }
    void RefreshAttackSelectionBlockerModifiers()
    {
        GetAllTriggersInBoardNonAlloc(ref currentFrameAttackSelectionBlockerModifiers);
    }
    void RefreshTokenAmountModifiers()
    {
        GetAllTriggersInBoardNonAlloc(ref currentFrameTokenAmountModifiers);
    }
    
    /// <summary>
    /// These are the per-frame caches filled by RefreshCachedModifiers and by
    /// IsAllowedToExecuteAttack.
    /// </summary>
    public List<IAttackDamageModifier> CurrentFrameAttackDamageModifiers => currentFrameAttackDamageModifiers;
    public List<IAttackSelectionBlockerModifier> CurrentFrameAttackSelectionBlockerModifiers => currentFrameAttackSelectionBlockerModifiers;
    public List<ITokenAmountModifier> CurrentFrameTokenAmountModifiers => currentFrameTokenAmountModifiers;
    
    /// <summary>
    /// Runs one attacker's full attack: validate the attacker, pick the target, run the
    /// before-attack triggers, play the move animation, deal damage, play the return animation, run
    /// the after-damage triggers, and refresh the modifiers. An attacker that is null or in the
    /// graveyard does nothing.
    /// </summary>
    public async Task StartCreatureAttackSequence(BattlePosition targetPosition, DamageContext damageContext, CreatureInstance attacker, AttackInstance usedMove)
    {
        if (attacker == null || IsCreatureDead(attacker))
        {
            Debug.Log($"Trying to attack with a null or dead creature: " + attacker?.CreatureName);
            return;
        }

        RefreshCachedModifiers();
        
        // The attack is redirected when the target slot is empty. During a simultaneous exchange,
        // it is also redirected when the target is at zero health but still on the board because
        // its death is being delayed.
        var shouldAttackClosestCreature = targetPosition.GetCreature() == null;
        if (isSimultaneousAttackInProgress && targetPosition.GetCreature() != null)
        {
            if (targetPosition.GetCreature()?.CurrentHealth <= 0)
            {
                shouldAttackClosestCreature = true;
            }
        }
        
        List<DamageContext> allTargetsDamageContexts = new();

        // select closest target instead
        if (shouldAttackClosestCreature)
        {
            var nextSlot = BattleState.GetClosestPositionThatHasACreature(targetPosition);
            if (nextSlot != null)
            {
                // The victim is set on both contexts, so damageContext.victim names the redirected
                // creature, which the target position rebuild below relies on.
                DamageContext newDamageContext = damageContext;
                newDamageContext.victim = nextSlot.GetCreature();
                damageContext.victim = newDamageContext.victim;
                
                allTargetsDamageContexts.Add(newDamageContext);
            }
        }
        else
        {
            allTargetsDamageContexts.Add(damageContext);
        }
        
        // Drops contexts with no victim or a victim already at zero health, so an empty redirect
        // or a creature whose death is pending is not hit.
        allTargetsDamageContexts.RemoveAll(x => x.victim == null || x.victim.CurrentHealth <= 0);

        foreach (var mutDamageControlTarget in allTargetsDamageContexts)
        {
            await OnBeforeCreatureAttacks(attacker, mutDamageControlTarget);
        }
        
        // Only the original context's cancellation is checked before the animations start.
        if (damageContext.HasBeenCancelled)
            return;
        
        // Animations and effects are aimed at the victim's actual position after any redirect.
        if (damageContext.victim != null)
            targetPosition = new BattlePosition(damageContext.victim);
        
        await BoardDisplayManager.Instance.PlayMoveTowardsTargetAnimation(attacker, targetPosition.slotId);
        
        foreach (var mutDamageControlTarget in allTargetsDamageContexts)
        {
            BoardDisplayManager.Instance.PlayAttackTargetVfx(usedMove, targetPosition);
            await DamageCreature(mutDamageControlTarget);
        }
        
        // No return animation plays for an attacker that ended up in the graveyard.
        if (!IsCreatureDead(attacker))
        {
            await BoardDisplayManager.Instance.PlayReturnToPositionAnimation(attacker);
        }

        foreach (var mutDamageControlTarget in allTargetsDamageContexts)
        {
            await OnAfterCreatureGetsDamaged(mutDamageControlTarget);
        }

        RefreshCachedModifiers();
    }

    /// <summary>
    /// Runs the before-damage triggers, applies armor, lowers health, records the hit, and then
    /// checks for death. It stops after the triggers if the victim became null or the damage was
    /// cancelled.
    /// </summary>
    private async Task DamageCreature(DamageContext damageContext)
    {
        await OnBeforeCreatureGetsDamaged(damageContext);
        
        if (damageContext.victim == null)
            return;
        
        if (damageContext.HasBeenCancelled)
            return;
        
        // Negative damage left by the triggers becomes zero.
        damageContext.damageValue = Mathf.Max(0, damageContext.damageValue);

        int damageBeforeArmor = damageContext.damageValue;
        // Sums the amounts of every armor token on the victim.
        int armorCount = damageContext.victim.TokenInstances
            .Where(x => x.TokenEffect is ArmorTokenEffect)
            .Aggregate(0, (acc, x) => acc + x.Amount);

        // Damage at least equal to the total armor removes all armor through ApplyTokenChange,
        // with its triggers and animation. Smaller damage eats through the armor stacks in order,
        // without triggers. For example, 4 damage against stacks of 3 and 2 removes the first
        // stack and leaves the second at 1, with max(0, 4−5) = 0 health lost; 7 damage against the
        // same stacks removes all armor and costs 2 health.
        if (damageBeforeArmor >= armorCount)
        {
            await ApplyTokenChange(new TokenContext
            {
                target = damageContext.victim,
                tokenContextType = TokenContext.TokenContextType.Remove,
                tokenType = TokenContext.TokenType.ScriptableObject,
                tokenScriptableObject = ConstantsManager.BattleConfig.armorToken
            });
        }
        else if (armorCount > 0)
        {
            var armors = damageContext.victim.TokenInstances.Where(x => x.TokenEffect is ArmorTokenEffect);
            var runningDamageBeforeArmor = damageBeforeArmor;

            foreach (var armor in armors)
            {
                if (runningDamageBeforeArmor <= 0) break;

                if (armor.Amount < runningDamageBeforeArmor)
                {
                    runningDamageBeforeArmor -= armor.Amount;
                    damageContext.victim.ForceRemoveTokenInstance(armor);
                }
                else
                {
                    armor.Amount -= runningDamageBeforeArmor;
                    runningDamageBeforeArmor = 0;
                }
            }
        }
        var damageWithArmor = Mathf.Max(0, damageBeforeArmor - armorCount);

        damageContext.victim.CurrentHealth -= damageWithArmor;

        boardDisplayManager.PlayDamageAnimation(damageContext.victim, damageContext);
        // The context is recorded after health changes and before the death check.
        BattleState.BattleHistory.RegisterDamageContext(damageContext);

        // Achievement for dealing 50 damage in one hit
        if (damageContext.damageValue >= 50 && !damageContext.HideDamageNumber)
        {
            // small verification to not get the achievement because of AI damage (Orok Talent)
            if (damageContext.damageSource.TryGetSourceCreature()?.IsPlayer2Creature == false)
            {
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.FiftyDamageOneHit);
            }
        }
        
        // During a simultaneous exchange, a paired victim at zero health only has its context
        // stored here.
        await CheckForDeath(damageContext.victim, damageContext);
    }
    
    /// <summary>
    /// Used for damage outside an attack sequence. There is no critical roll, no before-attack
    /// trigger and no move animation, but the after-damage triggers still run.
    /// </summary>
    public async Task DamageCreatureThenTriggerAfterDamageEvent(DamageContext damageContext)
    {
        await DamageCreature(damageContext);
        await OnAfterCreatureGetsDamaged(damageContext);
    }
    
    /// <summary>
    /// The cast truncates toward zero: 5 healing with a 1.5 multiplier gives 7, and 1 with a 0.5
    /// multiplier gives 0.
    /// </summary>
    public static int GetHealingAmountAfterRuleMultiplicator(int healValue, bool isBecauseOfTaming)
    {
        var battleHealMultiplicator = isBecauseOfTaming ? GameModeManager.CurrentRules.tamingHealingMultiplicator : GameModeManager.CurrentRules.battleHealingMultiplicator;
        return (int)(healValue * battleHealMultiplicator);
    }
    
    /// <summary>
    /// The multiplied value is written back to the context. recoveredHpAfterHeal is computed from
    /// CurrentHealth before and after the change, so it holds whatever the health actually went up
    /// by, and history records the heal only after the heal triggers.
    /// </summary>
    public async Task HealCreature(HealContext healContext)
    {
        var healValueAfterMultiplicator = GetHealingAmountAfterRuleMultiplicator(healContext.healValue, healContext.isBecauseOfTaming);
        healContext.healValue = healValueAfterMultiplicator;
        var healthBeforeHeal = healContext.target.CurrentHealth;
        healContext.target.CurrentHealth += healContext.healValue;
        healContext.recoveredHpAfterHeal = healContext.target.CurrentHealth - healthBeforeHeal;
        await boardDisplayManager.PlayHealAnimation(healContext);
        await OnAfterCreatureGetsHealed(healContext);

        BattleState.BattleHistory.RegisterHeal(healContext);
    }
    
    /// <summary>
    /// Before-change triggers may cancel the change. An Add needs a token instance; a Remove works
    /// either by instance or by scriptable object. The animation plays once the change is applied,
    /// and the after-change triggers run only when the token result reports that a change was made.
    /// </summary>
    public async Task ApplyTokenChange(TokenContext tokenChangeContext)
    {
        await OnBeforeAppliedTokenChange(tokenChangeContext);

        if (tokenChangeContext.HasBeenCancelled)
        {
            Debug.Log("Token change for " + tokenChangeContext.target.CardName + " has been cancelled");
            return;
        }
        
        if (tokenChangeContext.tokenContextType == TokenContext.TokenContextType.Add)
        {
            if (tokenChangeContext.tokenInstance == null)
            {
                Debug.LogError("Trying to ADD token with a null token instance");
                return;
            }
            
            // A token added during a turn gets this flag, and every added token also records the
            // turn number.
            if (IsTurnInProgress)
                tokenChangeContext.tokenInstance.DontCountDownFirstTurn = true;
            
            tokenChangeContext.tokenInstance.TurnWhenTokenWasAdded = BattleState.TurnCount;
                
            tokenChangeContext.tokenInstance.RefreshTokenProperties(tokenChangeContext.target);
            tokenChangeContext.target.AddTokenInstance(tokenChangeContext);
            // Unlocks the achievement when any token on the target reaches 99, provided the source
            // creature belongs to player 1.
            if (tokenChangeContext.target.TokenInstances.Any(x => x.Amount >= 99))
            {
                if (tokenChangeContext.sourceThatAddedOrRemovedTheToken.TryGetSourceCreature()?.IsPlayer2Creature == false)
                {
                    AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.StackNinetyNineEffects);
                }
            }
            BattleState.BattleHistory.RegisterAddedToken(tokenChangeContext, tokenChangeContext.target, tokenChangeContext.tokenInstance, tokenChangeContext.tokenInstance.Amount);
        }
        else if (tokenChangeContext.tokenContextType == TokenContext.TokenContextType.Remove)
        {
            if (tokenChangeContext.tokenType == TokenContext.TokenType.Instance)
            {
                if (tokenChangeContext.tokenInstance == null)
                {
                    Debug.LogError("Trying to REMOVE token with a null token instance");
                    return;
                }
                
                tokenChangeContext.target.RemoveTokenInstance(tokenChangeContext, tokenChangeContext.tokenInstance);
                // The removed instance is detached from its owner.
                tokenChangeContext.tokenInstance.Owner = null;
            }
            else if (tokenChangeContext.tokenType == TokenContext.TokenType.ScriptableObject)
            {
                tokenChangeContext.target.RemoveTokenScriptableObject(tokenChangeContext);
            }
        }
        else
        {
            Debug.LogError($"Trying to apply token change with invalid token context type {tokenChangeContext.tokenContextType}");
        }
        
        await boardDisplayManager.PlayTokenChangeAnimation(tokenChangeContext);

        if (tokenChangeContext.tokenResult.HasTokenChangeBeenMade)
            await OnAfterAppliedTokenChange(tokenChangeContext);
    }

    /// <summary>
    /// Adds the item to the state's list, links it back to that state, spawns it in that side's
    /// inventory display and re-sorts the display.
    /// </summary>
    public void AddItem(ItemInstance itemInstance, PlayerState playerState)
    {
        playerState.Items.Add(itemInstance);
        itemInstance.CurrentPlayerState = playerState;
        InventoryDisplayManager.GetInstance(BattleState.IsStatePlayer1(playerState)).SpawnItem(itemInstance);
        InventoryDisplayManager.GetInstance(BattleState.IsStatePlayer1(playerState)).SortItems();
    }

    /// <summary>
    /// The side is chosen by checking player 1's items. Any item not found there is treated as
    /// player 2's.
    /// </summary>
    public void RemoveItem(ItemInstance itemInstance)
    {
        bool player1 = BattleState.Player1State.Items.Contains(itemInstance);
        BattleState.GetPlayerState(player1).Items.Remove(itemInstance);
        InventoryDisplayManager.GetInstance(player1).RemoveItem(itemInstance);
    }
    
    /// <summary>
    /// Rolls against GetTamingProbability and writes the attempt into the top undo snapshot's
    /// metadata. On success the creature leaves its owner's board slot, is healed, is hidden, and
    /// joins the tamer's hand or draw pile or its newly tamed list; then the enemy board is
    /// refilled and the end is checked with the tame flag set. On failure the item is added to
    /// ItemsUsedInFailedTamingAttempts. Returns whether the tame succeeded.
    /// </summary>
    public async UniTask<bool> TameCreatureWithItem(CreatureInstance creatureToTame, ItemInstance itemUsed, int healAfterTame, bool joinDeckDirectlyOnTame)
    {
        float randomValue = RandomManager.RandomFloat(0f, 1f);
        float tamingProbability = GetTamingProbability(creatureToTame, itemUsed.ItemEffect as FoodItemEffect);
        Debug.Log($"Trying to tame with probability {tamingProbability} and random value {randomValue}");

        BattleStateSnapshots.TryPeek(out BattleState.BattleStateSnapshot latestSnapshot);
        if (latestSnapshot != null)
        {
            latestSnapshot.Metadata.hasTameAttempt = true;
            latestSnapshot.Metadata.itemUsed = itemUsed;
            latestSnapshot.Metadata.tameAttemptChance = tamingProbability;
            latestSnapshot.Metadata.tamedCreatureData = creatureToTame.CreatureData;
        }
        
        await boardDisplayManager.PlayTameAttemptAnimation(creatureToTame, tamingProbability);
        
        if (randomValue < tamingProbability)
        {
            BattleState.BattleHistory.RegisterTamedCreature(creatureToTame, tamingProbability, true);
            
            if (latestSnapshot != null)
            {
                latestSnapshot.Metadata.hasFailedTame = false;
            }
            
            await OnTameTrigger(new TameContext(creatureToTame, itemUsed));
            
            creatureToTame.ClearTokens();
            
            PlayerState previousCreatureOwner = BattleState.GetCreaturePlayerState(creatureToTame);
            // The slot is cleared directly rather than through RemoveCardFromBoard, so there is no
            // kill display and no graveyard entry.
            previousCreatureOwner.BoardCreatures.Remove(previousCreatureOwner.GetCreatureSlotId(creatureToTame));

            var creatureHealthBeforeTame = creatureToTame.CurrentHealth;
            HealCreature(new HealContext
            {
                target = creatureToTame,
                healingSource = itemUsed,
                healValue = healAfterTame,
                isBecauseOfTaming = true
            });

            creatureToTame.ResetLimitedUseMoves();
            
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.tamingSuccess);
            
            if (GameModeManager.CurrentRules.applyCurseOnTame)
            {
                EffectsAPI.AddRandomCurseToCreature(creatureToTame);
            }
            
            await boardDisplayManager.PlayTameSuccessAnimation(creatureToTame);
            
            boardDisplayManager.HideCreature(creatureToTame);
            
            // Creatures kept in NewlyTamedCreatures count toward victory in CheckBattleEnd and are
            // passed to the victory panel.
            if (joinDeckDirectlyOnTame)
                itemUsed.CurrentPlayerState.AddCardToHandOrDrawPileIfNoRoomLeft(creatureToTame);
            else
                itemUsed.CurrentPlayerState.NewlyTamedCreatures.Add(creatureToTame);
            
            itemUsed.CurrentPlayerState.NumberOfCreaturesTamedThisBattle++;

            boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
            UnlockablesManager.DiscoverCreature(creatureToTame.CreatureData);
            // Adds one to the run-wide tame counter kept in save data.
            SaveManager.SetValue<int>("numberOfTamesThisRun", SaveManager.GetValue<int>("numberOfTamesThisRun", 0) + 1);

            // Achievement thresholds: a success at a chance of 0.1 or less, a tame of a creature
            // still at full health, or a fourth tame in one battle on a difficulty index of 1 or
            // more.
            if (tamingProbability <= 0.1f)
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.SucceedHardTame);
            if (creatureHealthBeforeTame == creatureToTame.MaxHealth)
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.TameNoDamage);
            if (DifficultyConfig.currentDifficultyIndex >= 1 && itemUsed.CurrentPlayerState.NumberOfCreaturesTamedThisBattle >= 4)
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.TameALotOfCreaturesInOneBattle);
            
            await UniTask.Delay(10);

            await EnemyPlaceCardsToBoard();
            CheckBattleEnd(true);
            return true;
        }
        else
        {
            BattleState.BattleHistory.RegisterTamedCreature(creatureToTame, tamingProbability, false);
            
            if (latestSnapshot != null)
            {
                latestSnapshot.Metadata.hasFailedTame = true;
            }
            
            ItemsUsedInFailedTamingAttempts.Add(itemUsed);
            
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.tamingFail);
            
            await boardDisplayManager.PlayTameFailureAnimation(creatureToTame);
            
            // A failure at a chance of 0.9 or more unlocks its own achievement.
            if (tamingProbability >= 0.9f)
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.FailEasyTame);
            return false;
        }
    }

    /// <summary>
    /// Returns 0 for a non-food item or a temporary creature. Otherwise it starts from TamingFactor
    /// times a health factor, applies the food, mutation, attempt-token and difficulty multipliers,
    /// lets board modifiers adjust the result, and clamps it to the range 0 to 1.
    /// </summary>
    public float GetTamingProbability(CreatureInstance creature, FoodItemEffect foodEffect)
    {
        if (foodEffect == null)
        {
            Debug.LogError("Trying to tame " + creature.CardName + " with an item that is not a food");
            return 0;
        }
        if (creature.IsTemporary)
        {
            return 0;
        }
        
        // With a maximum of 20, full health gives 1−19/20 = 0.05, 10 health gives 0.55, and 1
        // health gives 1.
        float healthFactor01 = 1 - (creature.CurrentHealth - 1) / (float)creature.MaxHealth;
        float tamingProbability = creature.TamingFactor * healthFactor01;

        var foodCompatibility = Alimentation.GetFoodCompatibility(creature, foodEffect.alimentationType);
        if (foodCompatibility == Alimentation.FoodCompatibility.Compatible)
        {
            tamingProbability *= foodEffect.GetLikedFoodTamingEffectivenessMultiplicator(creature);
        }
        else if (foodCompatibility == Alimentation.FoodCompatibility.Disliked)
        {
            tamingProbability *= battleConfig.foodDislikeTamingEffectivenessMultiplicator;
        }
        else if (foodCompatibility == Alimentation.FoodCompatibility.Neutral)
        {
            tamingProbability *= battleConfig.foodNeutralTamingEffectivenessMultiplicator;
        }

        // Neutral and disliked food get their config multiplier first and then the food effect's
        // own multiplier.
        if (foodCompatibility == Alimentation.FoodCompatibility.Neutral || foodCompatibility == Alimentation.FoodCompatibility.Disliked)
        {
            tamingProbability *= foodEffect.GetNeutralOrDislikedFoodTamingEffectivenessMultiplicator(creature);
        }

        if (creature.HasAnyMutation)
        {
            tamingProbability *= battleConfig.mutationTamingEffectivenessMultiplicator;
        }

        int tamingAttemptTokenCount = creature.TokenInstances.Where(x => x.TokenEffect is TamingAttemptTokenEffect).Sum(x => x.Amount);
        // Each taming attempt token multiplies the chance once, so 2 tokens with a 0.8 multiplier
        // give ×0.64.
        for (int i = 0; i < tamingAttemptTokenCount; i++)
        {
            tamingProbability *= battleConfig.tamingAttemptEffectivenessMultiplication;
        }
        
        tamingProbability *= DifficultyConfig.CurrentDifficulty.tamingChanceMultiplier;

        // A creature at 1 health given compatible food is set to a chance of 1. The board
        // modifiers below can still change it before the clamp.
        if (creature.CurrentHealth == 1 && foodCompatibility == Alimentation.FoodCompatibility.Compatible)
        {
            tamingProbability = 1;
        }

        var allTamingChanceModifiers = GetAllTriggersInBoard<ITamingChanceModifier>();
        foreach (var tamingChanceModifier in allTamingChanceModifiers)
        {
            tamingChanceModifier.ModifyTamingChance(creature, ref tamingProbability);
        }
        
        tamingProbability = Mathf.Clamp(tamingProbability, 0, 1);

        return tamingProbability;
    }
    
    /// <summary>
    /// Draws only for player 1. A null draw (empty piles or a full hand) is skipped and the loop
    /// keeps going, and each appear animation is awaited before the next draw.
    /// </summary>
    public async Task<List<CreatureInstance>> DrawCardsForPlayer(int numberOfCards = 1)
    {
        List<CreatureInstance> drawnCards = new List<CreatureInstance>();
        for (int i = 0; i < numberOfCards; i++)
        {
            var card = DrawCardToHandInternal(BattleState.Player1State);
            if (card != null)
            {
                drawnCards.Add(card);
                await boardDisplayManager.PlayAppearAnimation(card);
            }
        }

        return drawnCards;
    }

    /// <summary>
    /// A creature at zero health is refused. Otherwise the before-retreat triggers run, the
    /// creature leaves its slot and loses the tokens that don't stay after a retreat, and it goes
    /// back to a pile. The after-retreat triggers run last, after any enemy refill.
    /// </summary>
    public async Task RetreatCreature(CreatureInstance creatureToRetreat)
    {
        if (creatureToRetreat.CurrentHealth <= 0)
        {
            Debug.LogError("Trying to retreat a dead creature " + creatureToRetreat.CardName);
            return;
        }
        
        await OnBeforeRetreatCreature(creatureToRetreat);
        
        PlayerState previousCreatureOwner = BattleState.GetCreaturePlayerState(creatureToRetreat);
        // The position is captured before the slot is cleared, so the after-retreat triggers
        // receive where the creature stood.
        BattlePosition creaturePosition = BattleState.GetCreatureBattlePosition(creatureToRetreat);
        previousCreatureOwner.BoardCreatures.Remove(previousCreatureOwner.GetCreatureSlotId(creatureToRetreat));
        creatureToRetreat.ClearTokensThatDontStayAfterRetreat();
        
        // Enemy creatures return to the draw pile so they can be placed again, while player 1's
        // creatures go to the discard pile.
        if (previousCreatureOwner == BattleState.Player2State)
        {
            BattleState.Player2State.DrawPile.Add(creatureToRetreat);
            boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
        }
        else
        {
            previousCreatureOwner.DiscardPile.Add(creatureToRetreat);
        }
        
        boardDisplayManager.RetreatCreature(creatureToRetreat);
        
        BattleState.BattleHistory.RegisterRetreat(creatureToRetreat);
        if (!creatureToRetreat.IsPlayer2Creature)
        {
            BattleStateSnapshots.TryPeek(out BattleState.BattleStateSnapshot latestSnapshot);
            if (latestSnapshot != null)
            {
                latestSnapshot.Metadata.hasRetreatedCreature = true;
                latestSnapshot.Metadata.placedOrRetreatedCreature = creatureToRetreat;
            }
        }

        // When an enemy retreats between turns, the enemy board is refilled right away. The wait
        // is longer while the board display is waiting for the other player.
        if (Progress == BattleProgress.WaitingForPlayers && creatureToRetreat.IsPlayer2Creature)
        {
            await UniTask.Delay(100);
            if (boardDisplayManager.CurrentDisplayMode == BoardDisplayManager.DisplayMode.WaitingForOtherPlayer)
            {
                // wait the time of the retreat animation to finish before placing new cards
                await UniTask.Delay(1000);
            }
            
            await EnemyPlaceCardsToBoard();
        }
        
        await OnAfterRetreatCreature(creatureToRetreat, creaturePosition);
    }
    
    /// <summary>
    /// Discarding mirrors retreating: player 2's card returns to its draw pile and player 1's goes
    /// to the discard pile. A card not in the hand is only logged.
    /// </summary>
    public async Task DiscardHandCard(CreatureInstance cardToDiscard)
    {
        PlayerState previousPlayerState = BattleState.GetCreaturePlayerState(cardToDiscard);
        if (previousPlayerState.Hand.Contains(cardToDiscard))
        {
            previousPlayerState.Hand.Remove(cardToDiscard);
            if (previousPlayerState == BattleState.Player2State)
            {
                BattleState.Player2State.DrawPile.Add(cardToDiscard);
                boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
            }
            else
            {
                previousPlayerState.DiscardPile.Add(cardToDiscard);
            }
            
            await boardDisplayManager.DiscardHandCard(cardToDiscard);
        }
        else
        {
            Debug.LogError("Trying to discard a card that is not in the hand: " + cardToDiscard.CardName);
        }
    }

    /// <summary>
    /// Fills each empty enemy slot, from 0 up, with the first draw pile creature whose preferred
    /// slot is −1 (any slot) or that slot. For example, with a draw pile of A preferring slot 2 and
    /// B preferring −1, an empty slot 0 takes B.
    /// </summary>
    public async UniTask EnemyPlaceCardsToBoard()
    {
        BattleState.Player2State.DrawPile.AddRange(BattleState.Player2State.NewlyTamedCreatures); // put newly tamed at the end of the draw pile
        BattleState.Player2State.NewlyTamedCreatures.Clear();

        for (int i = 0; i < BattleState.NumberOfSlots; i++)
        {
            // A missing key and a null entry both count as an empty slot.
            if (!BattleState.Player2State.BoardCreatures.ContainsKey(i) || BattleState.Player2State.BoardCreatures[i] == null)
            {
                var creature = BattleState.Player2State.DrawPile.Where(x => x.AIController.GetPreferredSlot() == -1 || x.AIController.GetPreferredSlot() == i).FirstOrDefault();
                if (creature != null)
                {
                    BattleState.Player2State.DrawPile.Remove(creature);
                    await PlaceCardToBoard(BattleState.Player2State, creature, i);
                    boardDisplayManager.RefreshEnemyRemainingCounter(BattleState);
                }
            }
        }

        OnEnemyTriesToPlaceCardToBoard?.Invoke();
    }
    
    /// <summary>
    /// Swaps when the target slot is occupied: a creature moved from slot 0 to slot 2, where X
    /// sits, leaves slot 2 with the creature and slot 0 with X. If slot 2 was empty, slot 0 is
    /// simply left empty.
    /// </summary>
    public async UniTask MoveCardToOtherSlot(CreatureInstance creatureInstance, int newSlotId, bool skipAnimation = false)
    {
        PlayerState previousCreatureOwner = BattleState.GetCreaturePlayerState(creatureInstance);
        
        // get old slot id
        var oldSlotId = previousCreatureOwner.GetCreatureSlotId(creatureInstance);
        //remove from old slot
        previousCreatureOwner.BoardCreatures.Remove(previousCreatureOwner.GetCreatureSlotId(creatureInstance));
        // get card at new slot
        CreatureInstance cardAtNewSlot = null;
        // TryGetValue leaves cardAtNewSlot null when the slot is empty.
        previousCreatureOwner.BoardCreatures.TryGetValue(newSlotId, out cardAtNewSlot);
        // move card to new slot
        previousCreatureOwner.BoardCreatures[newSlotId] = creatureInstance;
        // move other card to old slot if exists
        if (cardAtNewSlot != null)
        {
            previousCreatureOwner.BoardCreatures[oldSlotId] = cardAtNewSlot;
        }

        if (skipAnimation)
        {
            boardDisplayManager.TeleportCardInBoard(creatureInstance, newSlotId);
        }
        else
        {
            boardDisplayManager.MoveCardInBoard(creatureInstance, newSlotId);
            if (cardAtNewSlot != null)
            {
                boardDisplayManager.MoveCardInBoard(cardAtNewSlot, oldSlotId);
            }
            await UniTask.Delay(300);
        }
    }
    
    /// <summary>
    /// An occupied slot is only logged, and the card's display is reset. A card coming from the
    /// hand animates from the hand, and any other card is spawned straight onto the board.
    /// </summary>
    public async UniTask PlaceCardToBoard(PlayerState playerState, CreatureInstance creatureToPlace, int slotId)
    {
        if (playerState.BoardCreatures.ContainsKey(slotId) && playerState.BoardCreatures[slotId] != null)
        {
            Debug.LogError($"Trying to place {creatureToPlace.CardName} to slot {slotId} but it's already occupied by {playerState.BoardCreatures[slotId].CardName}");
            boardDisplayManager.ResetCreatureDisplayPosition(creatureToPlace, false);
            return;
        }
        
        playerState.BoardCreatures[slotId] = creatureToPlace;

        if (playerState.Hand.Contains(creatureToPlace))
        {
            playerState.Hand.Remove(creatureToPlace);
            boardDisplayManager.MoveCardFromHandToBoard(creatureToPlace, slotId, BattleState.IsStatePlayer1(playerState));
        }
        else
        {
            boardDisplayManager.SpawnToBoard(creatureToPlace, slotId, BattleState.IsStatePlayer1(playerState));
        }
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.cardPlaced);
        SoundsManager.PlayVoiceSound(creatureToPlace.CreatureData.PlacedSound);

        // Any pending attack owned by the placed creature is dropped, so it can't act on a
        // selection made before it entered the slot.
        BattleState.GetCreaturePlayerState(creatureToPlace).PendingAttacks.RemoveAll(x => x.Owner == creatureToPlace);
        
        await UniTask.Delay(300);

        BattleState.BattleHistory.RegisterEnterBattle(creatureToPlace);
        await OnCreaturePlayed(creatureToPlace);
        OnPlaceCreature?.Invoke(creatureToPlace);
        UnlockablesManager.SeeCreature(creatureToPlace.CreatureData);
        
        // Only player 1's placements write to the top undo snapshot.
        if (BattleState.IsStatePlayer1(playerState))
        {
            BattleStateSnapshots.TryPeek(out BattleState.BattleStateSnapshot latestSnapshot);
            if (latestSnapshot != null)
            {
                latestSnapshot.Metadata.hasPlacedCreature = true;
                latestSnapshot.Metadata.placedOrRetreatedCreature = creatureToPlace;
            }
        }
    }
    
    /// <summary>
    /// Updates the display first and then frees the slot, then waits one frame. Adding the creature
    /// to the graveyard is left to the caller.
    /// </summary>
    public async UniTask RemoveCardFromBoard(CreatureInstance creature)
    {
        boardDisplayManager.KillCreature(creature);

        PlayerState playerState = BattleState.GetCreaturePlayerState(creature);
        playerState.BoardCreatures.Remove(playerState.GetCreatureSlotId(creature));

        await UniTask.NextFrame();
    }
    
    /// <summary>
    /// The replacement takes over the original's slot in the board dictionary and its display
    /// object. A slot id of −1 means the original isn't on the board.
    /// </summary>
    public void ReplaceBoardCreature(CreatureInstance original, CreatureInstance replacement)
    {
        var originalSlotId = original.CurrentPlayerState.GetCreatureSlotId(original);
        if (originalSlotId == -1)
        {
            Debug.LogError("Can't replace creature that is not on the board!");
            return;
        }
        original.CurrentPlayerState.BoardCreatures[originalSlotId] = replacement;
        boardDisplayManager.ReplaceSpawnedCreatureInstance(original, replacement);
    }
    
    /// <summary>
    /// With noDuplicates set, an equal message already waiting in the queue, meaning the same text
    /// and source, is not queued again.
    /// </summary>
    public void AddMessageToShowAfterCurrentAttackSequence(EffectMessage effectMessage, bool noDuplicates = false)
    {
        if (noDuplicates && messagesToDisplayAfterCurrentAttackSequence.Contains(effectMessage))
        {
            return;
        }
        
        messagesToDisplayAfterCurrentAttackSequence.Enqueue(effectMessage);
    }
    
    /// <summary>
    /// The turn's set is created on first use. A noDuplicates message that was already shown this
    /// turn is skipped, and every shown message is added to the set.
    /// </summary>
    public async Task DisplayMessageInBetweenTurns(EffectMessage effectMessage, bool noDuplicates = false)
    {
        if (!messagesDisplayedInBetweenTurns.ContainsKey(BattleState.TurnCount))
        {
            messagesDisplayedInBetweenTurns[BattleState.TurnCount] = new HashSet<EffectMessage>();
        }
        
        if (noDuplicates && messagesDisplayedInBetweenTurns[BattleState.TurnCount].Contains(effectMessage))
        {
            return;
        }
            
        messagesDisplayedInBetweenTurns[BattleState.TurnCount].Add(effectMessage);
        
        await ShowEffectMessage(effectMessage);
    }
    
    /// <summary>
    /// A talent source first plays the talent name animation on its owner, while other sources and
    /// null skip it. The line is recorded in history before the dialogue box is awaited.
    /// </summary>
    private async Task ShowEffectMessage(EffectMessage effectMessage)
    {
        if (effectMessage.source != null)
        {
            if (effectMessage.source is TalentInstance talent)
            {
                await boardDisplayManager.PlayTalentNameAnimation(talent.Owner, talent);
            }
        }
        
        BattleState.BattleHistory.RegisterDialogue(effectMessage.message, effectMessage.source);
        await DialogueBoxManager.Instance.ShowDialogueBoxWithText(effectMessage.message, true);
    }

    /// <summary>
    /// The history entry is registered before the item is used and removed again from the current
    /// turn if the use fails. A successfully used item is removed from inventory unless it has
    /// infinite uses.
    /// </summary>
    public async Task<bool> UseItemOnCreature(ItemInstance item, CreatureInstance target)
    {
        BattleHistory.UseItemTurnAction usedItemAction = BattleState.BattleHistory.RegisterItemUsed(item, target);
        bool succesfullyUsed = await item.ItemEffect.UseItem(target);
        if (succesfullyUsed)
        {
            if (!item.ItemEffect.IsInfiniteUse())
                RemoveItem(item);

            await OnAfterUseItem(item, target);
        }
        else
        {
            BattleState.BattleHistory.GetCurrentTurnHistory().turnActions.Remove(usedItemAction);
        }
        return succesfullyUsed;
    }

    /// <summary>
    /// Opens only when the left holder is shown and the board is in Normal mode. It lists a copy of
    /// player 1's draw pile, with at most zero cards selectable, and IsDrawPileShown stays true
    /// until the menu closes.
    /// </summary>
    public async void ShowDrawPile()
    {
        if (!HoldersDisplayManager.Instance.IsLeftHolderShown)
            return;
        if (BoardDisplayManager.Instance.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Normal)
            return;
        
        var settings = new CardSelectionMenu.MenuSettings();
        settings.title = drawPileTitle.GetLocalizedString();
        settings.maxNumberOfCards = 0;
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openPile);
        IsDrawPileShown = true;
        await cardSelectionMenu.AskForCardSelection(BattleState.Player1State.DrawPile.Select(x => (CardInstance)x).ToList(), settings);
        IsDrawPileShown = false;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.closePile);
    }
    
    /// <summary>
    /// Works the same way as ShowDrawPile, but requires the right holder to be shown and lists
    /// player 1's discard pile.
    /// </summary>
    public async void ShowDiscardPile()
    {
        if (!HoldersDisplayManager.Instance.IsRightHolderShown)
            return;
        if (BoardDisplayManager.Instance.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Normal)
            return;
        
        var settings = new CardSelectionMenu.MenuSettings();
        settings.title = discardPileTitle.GetLocalizedString();
        settings.maxNumberOfCards = 0;
        
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openPile);
        IsDiscardPileShown = true;
        await cardSelectionMenu.AskForCardSelection(BattleState.Player1State.DiscardPile.Select(x => (CardInstance)x).ToList(), settings);
        IsDiscardPileShown = false;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.closePile);
    }

    /// <summary>
    /// HasBattleStarted is set once the draws are done. The hand cap can cut the draws short before
    /// NumberOfCardsToDraw is reached.
    /// </summary>
    private void DrawInitialCards()
    {
        for (int i = 0; i < NumberOfCardsToDraw; i++)
        {
            DrawCardToHandInternal(BattleState.Player1State);
        }
        HasBattleStarted = true;
    }

    /// <summary>
    /// An empty draw pile is refilled with the whole discard pile, and if both are empty it returns
    /// null. A full hand also returns null, after that refill. The pick is seeded with the turn
    /// count as text, followed by the diary's run seed when a diary progression exists.
    /// </summary>
    CreatureInstance DrawCardToHandInternal(PlayerState playerState)
    {
        if (playerState.DrawPile.Count == 0)
        {
            if (playerState.DiscardPile.Count == 0)
                return null;
            playerState.DrawPile.AddRange(playerState.DiscardPile);
            playerState.DiscardPile.Clear();
        }

        if (playerState.Hand.Count >= MaxCardsInHand)
            return null;
        
        string SEED = BattleState.TurnCount.ToString();
        if (DiaryProgressionManager.Instance != null)
        {
            SEED += DiaryProgressionManager.Instance.RunSeed;
        }
        var rng = new SeededNumberGenerator(SEED);
        var creature = playerState.DrawPile.GetRandomElementWithSeed(rng);
        
        // On turn 0 a creature with the first responder talent replaces the random pick, and the
        // first such creature in the draw pile is the one used.
        if (BattleState.TurnCount == 0) // check for first responder talent
        {
            var firstResponderCreature = playerState.DrawPile.FirstOrDefault(x => x.TalentInstances.Any(y => y.TalentData == ConstantsManager.BattleConfig.firstResponderTalent));
            if (firstResponderCreature != null)
                creature = firstResponderCreature;
        }
        
        playerState.DrawPile.Remove(creature);
        playerState.Hand.Add(creature);
        boardDisplayManager.SpawnCardToHand(creature);
        return creature;
    }
}
