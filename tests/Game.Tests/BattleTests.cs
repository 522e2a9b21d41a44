/*
 * Tests the battle rules end to end: the order in which queued moves are used in a turn, the
 * decision rules for picking moves and ending turns, token stacking and expiry, damage and armor,
 * attack and speed modifiers, creature generation from data and seed, move availability, snapshots
 * with undo and redo, and AI move choice. The constructor wires one BattleManager to a board, two
 * creature bars and a shared config whose token index the Token helper fills. It also spawns the
 * DecisionManager, undo button and whistle manager that the tests reach through their static
 * instances. Creatures are placed straight into a side's board slots by the Creature helper, and
 * effects come from Api, which makes a creature the source of a blank move. xUnit builds a new
 * instance for each test, so every test starts from this freshly wired battle.
 */
using CardEffectsScripts.TalentsScripts;
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle scene's managers; its display parts are there but only awoken (no card is drawn on the board)
public class BattleTests : GameTest
{
    /// <summary>
    /// Index handed to the config; each token made by Token is appended to its entries, so tokens
    /// created in a test are registered before any effect looks them up.
    /// </summary>
    private readonly TokenIndex tokens;
    /// <summary>
    /// Shared constants; tests assign the armor, attack, weak, speed, slow, torpidity and
    /// move-disabler tokens here before running the effects that read them.
    /// </summary>
    private readonly BattleConfigScriptableObject config;
    private readonly BattleManager battle;

    public BattleTests()
    {
        // Static rules are replaced for each test, so a flag such as aiControlsPlayerAttacks set
        // by one test does not leak into the next.
        GameModeManager.CurrentRules = new GameRules();
        tokens = Asset<TokenIndex>();
        config = Constants(c => c.tokenIndex = tokens);
        FullscreenCreatureBarDisplayer.currentSkipTurnMode = AutoSkipTurnInjector.SkipTurnMode.Auto;
        // The board gets a hand-position holder and an upcoming-enemy displayer with its counter
        // text, each built inactive-then-disabled by Part.
        var board = Part<BoardDisplayManager>(("handPositionsHolder", new GameObject()),
            ("upcomingEnemyDisplayer", Part<UpcomingEnemyDisplayer>(("enemyRemainingCounterText", Part<TextMeshProUGUI>()))));
        // The battle manager gets both fullscreen bars, built by Bar, along with the board and the
        // shared config.
        battle = Spawn<BattleManager>(("boardDisplayManager", board), ("battleConfig", config),
            ("fullscreenCreatureBarDisplayer", Bar()), ("fullscreenCreatureBarDisplayer2", Bar()));
        // Tests reach this manager only through DecisionManager.Instance, so it needs no field.
        Spawn<DecisionManager>(("battleManager", battle));
        Part<UndoButtonDisplayer>();
        // The whistle manager is read back through RetreatWhistleManager.Instance when a snapshot
        // is restored.
        Part<RetreatWhistleManager>(("whistleObject", new GameObject()));
    }

    /// <summary>
    /// Shorthand for the live state that the helpers and assertions read and mutate.
    /// </summary>
    private BattleState State => battle.BattleState;

    /// <summary>
    /// Moves are grouped by lane, which is the board slot, and used slot by slot. Within a lane,
    /// priority comes before speed: in slot 0, move 0 (priority 1, speed 1) goes before move 1
    /// (priority 0, speed 5). Slot 1 contributes only move 2, because move 3's owner is asleep.
    /// </summary>
    [Fact]
    public void TurnUsesEachLaneMovesByPriorityThenSpeed()
    {
        var mark = Token(new ArmorTokenEffect());
        // A bare torpidity token is set alongside the sleep token added to move 3's owner below.
        config.torpidityToken = Token(null);
        // Each tuple is (speed, is first player, slot, attack priority), and each move hits once
        // with the armor-effect mark token.
        var moves = new[] { (1, true, 0, 1), (5, false, 0, 0), (1, true, 1, 0), (2, false, 1, 0), (3, true, 2, 0), (3, false, 2, 0) }
            .Select(x => Creature(10, x.Item1, x.Item2, x.Item3,
                Move($"{{\"attackPriority\":{x.Item4}}}", new DoomAttackEffect { numberOfHits = 1, token = mark })).AttackInstances[0]).ToList();
        // Moves are queued straight into each owner's side, bypassing the decision rules.
        moves.ForEach(m => m.Owner.CurrentPlayerState.PendingAttacks.Add(m));
        Run(Api(moves[3].Owner).AddToken(moves[3].Owner, Token(new SleepTokenEffect())));
        // Both sides end their selection, first player then second, and the loop waits for turn 1
        // and the battle-end check.
        DecisionManager.Instance.RequestEndTurn(true);
        DecisionManager.Instance.RequestEndTurn(false);
        RunUntil(() => State.TurnCount == 1 && battle.HasCheckedForBattleEnd);

        // Turn 0's history holds moves 0, 1, 2, 5, 4. In slot 2 both moves have priority 0 and
        // speed 3, and the second player's move 5 is used first.
        Assert.Equal(new[] { 0, 1, 2, 5, 4 }.Select(i => moves[i]), State.BattleHistory.GetAllTurnsHistory()[0].movesUsed);
        var sides = new[] { State.Player1State, State.Player2State };
        Assert.Empty(sides.SelectMany(side => side.PendingAttacks));
        // Token sums per side are checked, first player then second, and include the sleep token
        // on move 3's owner.
        Assert.Equal(new[] { 2, 3 }, sides.Select(side => side.BoardCreatures.Values.Sum(c => c.TokenInstances.Sum(t => t.Amount))));
    }

    /// <summary>
    /// Requesting a second move for the same creature replaces the first. Requesting the queued
    /// move again removes it, leaving the side with nothing pending.
    /// </summary>
    [Fact]
    public void DecisionsKeepOneMovePerCreatureAndEndTheTurnOnlyBetweenTurns()
    {
        var creature = Creature(10, 1, true, 0, Move("{}"), Move("{}"));
        var (first, second) = (creature.AttackInstances[0], creature.AttackInstances[1]);
        var decisions = DecisionManager.Instance;
        decisions.RequestAttack(creature, first);
        decisions.RequestAttack(creature, second);
        Assert.Equal(new[] { second }, State.Player1State.PendingAttacks);
        decisions.RequestAttack(creature, second);
        Assert.Empty(State.Player1State.PendingAttacks);

        // While a turn is in progress, ending the turn is ignored; it is accepted only while
        // waiting for players.
        battle.Progress = BattleManager.BattleProgress.TurnInProgress;
        decisions.RequestEndTurn(true);
        Assert.False(State.Player1State.finishedTurnSelection);
        battle.Progress = BattleManager.BattleProgress.WaitingForPlayers;
        decisions.RequestEndTurn(true);
        Assert.True(State.Player1State.finishedTurnSelection);
        // Ending the turn records exactly one snapshot, whose metadata reads ended turn true and
        // turn count 1.
        var snapshot = Assert.Single(battle.BattleStateSnapshots);
        Assert.Equal((true, 1), (snapshot.Metadata.hasEndedTurn, snapshot.Metadata.turnCount));
    }

    /// <summary>
    /// Adding the same token with the same duration adds to its amount: 1 + 2 = 3. A different
    /// duration (2 turns) starts a new instance of amount 1. A non-stackable token is added once
    /// and refused the second time, giving amounts 3, 1, 1.
    /// </summary>
    [Fact]
    public void TokensStackOnlyWithTheSameTokenAndDuration()
    {
        var target = Creature(10, 1, false, 0);
        var api = Api(target);
        var stackable = Token(null);
        var single = Token(null, "{\"isStackable\":false}");
        Run(api.AddToken(target, stackable));
        Run(api.AddToken(target, stackable, new TokenInstance.TokenSettings { Amount = 2 }));
        Run(api.AddToken(target, stackable, new TokenInstance.TokenSettings { NumberOfTurnsLeft = 2 }));
        Run(api.AddToken(target, single));
        Assert.Empty(Run(api.AddToken(target, single)).TokensAdded);
        Assert.Equal(new[] { 3, 1, 1 }, target.TokenInstances.Select(t => t.Amount));

        // At MaxStack the stack refuses another add, and no new instance is made either.
        target.TokenInstances[0].Amount = TokenScriptableObject.MaxStack;
        Assert.Empty(Run(api.AddToken(target, stackable)).TokensAdded);
        // Removing by token data drops both stackable instances, the 3-stack and the 2-turn one,
        // leaving only the single token.
        Run(api.RemoveTokenScriptableObject(target, stackable));
        Assert.Equal(new[] { single }, target.TokenInstances.Select(t => t.TokenData));
    }

    /// <summary>
    /// The timed token lasts 2 turns by default, and an unlimited token reports -1 turns. A timed
    /// instance added while a turn is in progress is a separate instance, since its 1 turn differs
    /// from the default 2.
    /// </summary>
    [Fact]
    public void TokensCountDownAtEachTurnEndUntilTheyExpire()
    {
        var creature = Creature(10, 1, false, 0);
        var api = Api(creature);
        var timed = Token(new ArmorTokenEffect(), "{\"hasLimitedNumberOfTurns\":true,\"defaultNumberOfTurns\":2}");
        var lasting = Token(new ArmorTokenEffect());
        Run(api.AddToken(creature, timed));
        Run(api.AddToken(creature, lasting));
        battle.Progress = BattleManager.BattleProgress.TurnInProgress;
        Run(api.AddToken(creature, timed, new TokenInstance.TokenSettings { NumberOfTurnsLeft = 1 }));

        Run(battle.OnFinishTurnTrigger());
        // After the first turn end the default timed token drops 2 to 1, while the one added
        // mid-turn still shows 1.
        Assert.Equal(new[] { 1, -1, 1 }, creature.TokenInstances.Select(t => t.NumberOfTurnsLeft));
        Run(battle.OnFinishTurnTrigger());
        // After the second turn end both timed instances are gone and only the unlimited token
        // remains.
        Assert.Equal(new[] { lasting }, creature.TokenInstances.Select(t => t.TokenData));
    }

    [Fact]
    public void DamageIsChangedByReceivedDamageTokensAndTakenByArmor()
    {
        // The config's armor token is what absorbs damage below.
        config.armorToken = Token(new ArmorTokenEffect());
        var vulnerable = Token(new ReceivedDamageChangeTokenEffect());
        var sturdy = Token(new ReceivedDamageChangeTokenEffect { damageIncrease = -1 });
        var victim = Creature(20, 1, false, 0);
        var api = Api(Creature(10, 1, true, 0));
        // Resets the victim to 20 health, adds amount copies of the token, deals the damage,
        // removes the token and returns the health lost.
        int Hit(TokenScriptableObject token, int amount, int damage)
        {
            victim.CurrentHealth = 20;
            Run(api.AddToken(victim, token, new TokenInstance.TokenSettings { Amount = amount }));
            Run(api.DamageCreatureWithoutAttackAnimation(victim, damage));
            victim.RemoveTokenScriptableObject(new TokenContext { tokenScriptableObject = token });
            return 20 - victim.CurrentHealth;
        }

        // With its default settings, 2 vulnerability tokens turn 3 damage into 5. With
        // damageIncrease -1, 5 sturdy tokens turn 3 damage into 0, not a negative number.
        Assert.Equal(5, Hit(vulnerable, 2, 3));
        Assert.Equal(0, Hit(sturdy, 5, 3));
        // 4 armor absorbs all 3 damage and 1 armor is left. The next 5 damage spends that 1 armor
        // and takes 4 health, leaving 16 with no armor.
        Run(api.AddToken(victim, config.armorToken, new TokenInstance.TokenSettings { Amount = 4 }));
        Run(api.DamageCreatureWithoutAttackAnimation(victim, 3));
        Assert.Equal((20, 1), (victim.CurrentHealth, victim.TokenInstances.Single().Amount));
        Run(api.DamageCreatureWithoutAttackAnimation(victim, 5));
        Assert.Equal(16, victim.CurrentHealth);
        Assert.Empty(victim.TokenInstances);

        (State.TurnCount, victim.CurrentHealth) = (1, 1);
        // Another second-player creature stands in slot 1 when the victim at 1 health takes its
        // last point of damage.
        Creature(10, 1, false, 1);
        Run(api.DamageCreatureWithoutAttackAnimation(victim, 1));
        // The dead victim goes to its side's graveyard and leaves the board.
        Assert.Equal(new[] { victim }, State.Player2State.Graveyard);
        Assert.False(State.Player2State.IsCreatureOnTheBoard(victim));
    }

    /// <summary>
    /// Attack and weak tokens are added through AddDamageToken: +2 on a 5-damage move gives 7 and
    /// -1 gives 4. The frame run lets the new values show before they are read.
    /// </summary>
    [Fact]
    public void MoveDamageCountsItsOwnersAttackAndWeakTokens()
    {
        config.attackToken = Token(new AttackDamageTokenEffect());
        config.weakToken = Token(Set(new AttackDamageTokenEffect(), ("damageAdd", -1)));
        var owner = Creature(10, 1, true, 0, Move("{\"attackDamage\":5}"));
        var other = Creature(10, 1, true, 1, Move("{\"attackDamage\":5}"));
        var api = Api(owner);
        Run(api.AddDamageToken(owner, 2));
        Run(api.AddDamageToken(other, -1));
        RunFrames(1);
        Assert.Equal(new[] { 7, 4 }, new[] { owner, other }.Select(c => c.AttackInstances[0].AttackDamage));

        // Adding -10 more gives a bonus of 2 and a malus of -10, and the damage is floored at 0
        // rather than 5 + 2 - 10 = -3.
        Run(api.AddDamageToken(owner, -10));
        RunFrames(1);
        var modifier = owner.AttackInstances[0].GetAttackStatModifier();
        Assert.Equal((2, -10, 0), (modifier.Bonus, modifier.Malus, owner.AttackInstances[0].AttackDamage));
    }

    /// <summary>
    /// The leader has 3 speed plus a +2 token, giving 5. Its adjacent ally in slot 1 reads 4 and
    /// the far ally in slot 2 reads 3. The enemy in slot 1 is unaffected at 3. The ally's 5-damage
    /// move also reads 6.
    /// </summary>
    [Fact]
    public void SpeedCountsTokensAdjacentTalentsAndMutations()
    {
        config.speedToken = Token(new SpeedTokenEffect());
        config.slowToken = Token(Set(new SpeedTokenEffect(), ("speedBonus", -1)));
        var leader = Creature(10, 3, true, 0);
        leader.AddNonMutationTalent(new TalentInstance(Asset<TalentScriptableObject>(null, ("talentEffect", new PheromonesTalentEffect())), leader));
        var ally = Creature(10, 3, true, 1, Move("{\"attackDamage\":5}"));
        var far = Creature(10, 3, true, 2);
        var enemy = Creature(10, 3, false, 1);
        Run(Api(leader).AddSpeedToken(leader, 2));
        RunFrames(1);
        Assert.Equal(new[] { 5, 4, 3, 3 }, new[] { leader, ally, far, enemy }.Select(c => c.Speed));
        Assert.Equal(6, ally.AttackInstances[0].AttackDamage);

        // A -10 speed token floors speed at 0. A +2 mutation raises base speed to 5, yet speed
        // still reads 0.
        Run(Api(far).AddSpeedToken(far, -10));
        far.Mutations.Add(new SpeedMutation(far, 2));
        Assert.Equal((0, 5), (far.Speed, far.BaseSpeed));
    }

    [Fact]
    public void CreatureIsBuiltFromItsDataAndSeed()
    {
        // Difficulty 0 multiplies the empty talent entry's chance by 0, so its probability of 100
        // never wins and the creature gets the one real talent.
        config.difficultyConfig = new DifficultyConfig { difficultyData = { new DifficultyConfig.DifficultyData { noneTalentChanceMultiplier = 0 } } };
        DifficultyConfig.currentDifficultyIndex = 0;
        var talent = Asset<TalentScriptableObject>();
        // With a talent the creature uses numberOfAttacksWhenHasTalent (2 to 2) instead of 1, so
        // it draws 2 distinct moves out of the 4 offered.
        var data = Asset<CreatureScriptableObject>("{\"maxHealth\":12,\"speed\":4,\"numberOfAttacks\":{\"x\":1,\"y\":1}," +
            "\"hasDifferentNumberOfAttacksWhenHasTalent\":true,\"numberOfAttacksWhenHasTalent\":{\"x\":2,\"y\":2}}");
        data.Talents.Add(new() { probability = 100 });
        data.Talents.Add(new() { item = talent, probability = 1 });
        data.Attacks.AddRange(Enumerable.Range(0, 4).Select(_ => new ItemProbability<AttackScriptableObject> { item = Move("{}"), probability = 1 }));

        var creature = new CreatureInstance(data, "seed");
        Assert.Equal((12, 4), (creature.CurrentHealth, creature.Speed));
        Assert.Equal(talent, creature.TalentInstances.Single().TalentData);
        Assert.Equal(2, creature.AttackInstances.Select(a => a.AttackData).Distinct().Count());
        // The same data and seed always yield the same moves in the same order.
        Assert.Equal(creature.AttackInstances.Select(a => a.AttackData), new CreatureInstance(data, "seed").AttackInstances.Select(a => a.AttackData));
    }

    [Fact]
    public void MovesCanBeChosenOnlyWithUsesLeftAndNoBlocker()
    {
        // The limited move allows one use, and its 0-hit doom effect spends that use without
        // hitting anything.
        var creature = Creature(10, 1, false, 0, Move("{\"isLimitedUse\":true,\"numberOfUses\":1}", new DoomAttackEffect { numberOfHits = 0 }), Move("{}"));
        var (limited, other, ai) = (creature.AttackInstances[0], creature.AttackInstances[1], creature.AIController);
        // With no chance of switching, the AI picks the first selectable move.
        ai.ChanceOfSelectingOtherAttack = 0;
        Assert.Equal(limited, ai.GetAttackToUse());

        Run(limited.AttackEffect.UseAttack(new BattlePosition(State, 0, true)));
        // Once its single use is spent, the limited move cannot be selected and the AI falls back
        // to the other move.
        Assert.False(limited.CanBeSelected);
        Assert.Equal(other, ai.GetAttackToUse());
        config.moveDisablerToken = Token(new DisableMoveTokenEffect());
        Run(Api(creature).AddMoveDisabler(creature, other));
        RunFrames(1);
        // With the other move disabled too, the AI has nothing to pick and returns null. Resetting
        // limited uses makes the first move selectable again.
        Assert.Null(ai.GetAttackToUse());
        creature.ResetLimitedUseMoves();
        Assert.Equal(limited, ai.GetAttackToUse());
    }

    [Fact]
    public void SnapshotRestoresCreaturesTokensMovesAndItems()
    {
        var item = new ItemInstance(Asset<ItemScriptableObject>());
        State.Player1State.SetItems(new List<ItemInstance> { item });
        var creature = Creature(10, 1, true, 0, Move("{\"isLimitedUse\":true,\"numberOfUses\":2}"));
        var api = Api(creature);
        Run(api.AddToken(creature, Token(null)));
        // Captured here: full health, no nickname, one token of amount 1, 2 uses left, the
        // creature in slot 0 and one item.
        var snapshot = new BattleState.BattleStateSnapshot(State);

        creature.CurrentHealth = 3;
        creature.Nickname = "Rex";
        creature.TokenInstances[0].Amount = 5;
        Run(api.AddToken(creature, Token(null)));
        creature.AttackInstances[0].CurrentNumberOfUses = 0;
        State.Player1State.BoardCreatures.Remove(0);
        State.Player1State.Graveyard.Add(creature);
        State.Player1State.Items.Clear();
        State.TurnCount = 3;
        RetreatWhistleManager.Instance.NumberOfUsesLeft = 0;
        // Everything changed after the capture is rolled back. That includes the second token, the
        // graveyard, the turn count and the whistle uses, which read 1 after the restore.
        snapshot.Restore(State);

        Assert.Equal(creature, State.Player1State.GetCreatureAtSlotId(0));
        Assert.Empty(State.Player1State.Graveyard);
        Assert.Equal((10, "", 2), (creature.CurrentHealth, creature.Nickname, creature.AttackInstances[0].CurrentNumberOfUses));
        Assert.Equal(1, creature.TokenInstances.Single().Amount);
        Assert.Equal(new[] { item }, State.Player1State.Items);
        Assert.Equal((0, 1), (State.TurnCount, RetreatWhistleManager.Instance.NumberOfUsesLeft));
    }

    [Fact]
    public void UndoGoesBackBeforeTheEndedTurnAndRedoReplaysIt()
    {
        // A main and a non-main inventory displayer are both in the scene for the undo.
        Part<InventoryDisplayManager>();
        Part<InventoryDisplayManager>(("isMainInventoryInstance", false));
        var food = new ItemInstance(Asset<ItemScriptableObject>());
        State.Player1State.SetItems(new List<ItemInstance> { food });
        var creature = Creature(10, 1);
        // The creature is off the board and held only in the discard pile.
        State.Player1State.DiscardPile.Add(creature);
        var undos = 0;
        battle.OnUndo += () => undos++;
        // Ending the turn takes the snapshot that the undo returns to.
        DecisionManager.Instance.RequestEndTurn(true);
        (creature.CurrentHealth, State.TurnCount) = (4, 1);
        // The food leaves the items and is listed among failed taming attempts.
        State.Player1State.Items.Remove(food);
        battle.ItemsUsedInFailedTamingAttempts.Add(food);

        // Undo moves the snapshot to the undone list and restores 10 health and turn 0. The food
        // listed in failed taming attempts stays out of the items.
        DecisionManager.Instance.RequestUndoLastTurn();
        RunUntil(() => undos == 1);
        Assert.Equal((10, 0), (creature.CurrentHealth, State.TurnCount));
        Assert.Empty(State.Player1State.Items);
        Assert.Empty(battle.BattleStateSnapshots);
        // Redo reapplies the ended turn, 4 health at turn 1, and moves the snapshot back so the
        // undone list is empty.
        DecisionManager.Instance.RequestRedoLastTurn();
        RunUntil(() => undos == 2);
        Assert.Equal((4, 1), (creature.CurrentHealth, State.TurnCount));
        Assert.Single(battle.BattleStateSnapshots);
        Assert.Empty(battle.UndidBattleStateSnapshots);
    }

    /// <summary>
    /// Even with a chance of 1 to pick another move, the move banned from AI selection is not
    /// chosen. The first player's creature gets no move from the enemy AI.
    /// </summary>
    [Fact]
    public void EnemyAISelectsItsControllersMoveOncePerCreature()
    {
        var ai = Spawn<EnemyAI>(("battleManager", battle));
        var enemy = Creature(10, 1, false, 0, Move("{}"), Move("{\"bannedFromAISelection\":true}"));
        var player = Creature(10, 1, true, 0, Move("{}"));
        enemy.AIController.ChanceOfSelectingOtherAttack = 1;
        ai.SelectAttackForCreature(enemy);
        ai.SelectAttackForCreature(player);
        Assert.Equal(new[] { enemy.AttackInstances[0] }, State.Player2State.PendingAttacks);
        Assert.Empty(State.Player1State.PendingAttacks);
        // An existing choice is kept: after the banned move is requested by hand, asking the AI
        // again leaves it queued.
        DecisionManager.Instance.RequestAttack(enemy, enemy.AttackInstances[1]);
        ai.SelectAttackForCreature(enemy);
        Assert.Equal(new[] { enemy.AttackInstances[1] }, State.Player2State.PendingAttacks);

        // With this rule the AI also picks for the first player's creature, queuing its only move.
        GameModeManager.CurrentRules.aiControlsPlayerAttacks = true;
        ai.SelectAttackForCreature(player);
        Assert.Equal(player.AttackInstances, State.Player1State.PendingAttacks);
    }

    [Fact]
    public void ControllersPickTheirMoveAndSlotFromTheBoard()
    {
        var moves = Enumerable.Range(0, 3).Select(_ => Move("{}")).ToArray();
        // The controller's three named moves are the creature's three moves in order, and it
        // stands in slot 1 of the second side.
        var son = Creature(30, 1, false, 1, moves);
        var ai = new PerfectSonAIController { wingSlashMove = moves[0], hypnosisMove = moves[1], talentEraserMove = moves[2] };
        Set(son, ("aiController", ai)).AIController.Initialize(son);
        // Alone on its side it picks the hypnosis move with preferred slot 1. With a second-side
        // creature in slot 0 it switches to the wing slash with slot -1.
        Assert.Equal((moves[1], 1), (ai.GetAttackToUse().AttackData, ai.GetPreferredSlot()));
        Creature(10, 1, false, 0);
        Assert.Equal((moves[0], -1), (ai.GetAttackToUse().AttackData, ai.GetPreferredSlot()));
        State.Player2State.BoardCreatures.Remove(0);
        State.TurnCount = 1;
        // With the slot cleared, turn 1 and the wing slash recorded as last used, it picks the
        // talent eraser.
        ai.AddLastUsedMove(son.AttackInstances[0]);
        Assert.Equal(moves[2], ai.GetAttackToUse().AttackData);

        var sequential = new UseAttacksSequentiallyAIController();
        Set(son, ("aiController", sequential)).AIController.Initialize(son);
        // The second move is made limited with no uses left, and the sequential controller then
        // returns the third move.
        Set(moves[1], ("isLimitedUse", true));
        son.AttackInstances[1].CurrentNumberOfUses = 0;
        Assert.Equal(son.AttackInstances[2], sequential.GetAttackToUse());
    }

    /// <summary>
    /// Effects run as if the source creature used a fresh blank move.
    /// </summary>
    private EffectsAPI Api(CreatureInstance source) => new(new AttackInstance(Move("{}"), source));

    /// <summary>
    /// The component is added and its fields set on an inactive object, then disabled before
    /// activation, so Awake runs with the fields filled but OnEnable and Start do not.
    /// </summary>
    private static T Part<T>(params (string, object)[] fields) where T : MonoBehaviour
    {
        var gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        T part = Set(gameObject.AddComponent<T>(), fields);
        part.enabled = false;
        gameObject.SetActive(true);
        return part;
    }

    /// <summary>
    /// Gives a bar displayer its canvas, side bar, name box, arrow, two texts and an illustration
    /// parent holding one Image child.
    /// </summary>
    private static FullscreenCreatureBarDisplayer Bar()
    {
        var illustration = new GameObject();
        var image = new GameObject();
        image.AddComponent<RectTransform>().SetParent(illustration.transform);
        image.AddComponent<Image>();
        return Part<FullscreenCreatureBarDisplayer>(("creatureBarCanvas", new GameObject().AddComponent<Canvas>()), ("sideBar", new GameObject()),
            ("attackNameBox", new GameObject()), ("illustrationParent", illustration), ("nextArrow", new GameObject().AddComponent<RectTransform>()),
            ("attackNameText", Part<TextMeshProUGUI>()), ("creatureNameText", Part<TextMeshProUGUI>()));
    }

    /// <summary>
    /// The token comes from optional JSON plus its effect and is registered with a guid equal to
    /// its position, so the first token gets "0".
    /// </summary>
    private TokenScriptableObject Token(AbstractTokenEffect effect, string json = null)
    {
        var token = Asset<TokenScriptableObject>(json, ("tokenEffect", effect));
        var entries = Get<List<AbstractIndex<TokenScriptableObject>.IndexEntry>>(tokens, "entries");
        entries.Add(new() { guid = entries.Count.ToString(), asset = token });
        return token;
    }

    /// <summary>
    /// With no effect given, the move uses a standard attack effect.
    /// </summary>
    private static AttackScriptableObject Move(string json, AbstractAttackEffect effect = null) =>
        Asset<AttackScriptableObject>(json, ("attackEffect", effect ?? new StandardAttackEffect()));

    // A creature from its data with the given moves in order; on the board when given a slot
    private CreatureInstance Creature(int health, int speed, bool player1 = true, int slot = -1, params AttackScriptableObject[] moves)
    {
        // Every creature is built from its health and speed JSON with the fixed seed "seed".
        var creature = new CreatureInstance(Asset<CreatureScriptableObject>($"{{\"maxHealth\":{health},\"speed\":{speed}}}"), "seed");
        foreach (var move in moves)
            creature.AddNonMutationMove(new AttackInstance(move, creature));
        // The side is set even when the creature stays off the board.
        creature.CurrentPlayerState = State.GetPlayerState(player1);
        // A slot of -1 keeps the creature off the board; otherwise it takes that slot, replacing
        // any occupant.
        if (slot >= 0)
            creature.CurrentPlayerState.BoardCreatures[slot] = creature;
        return creature;
    }
}
