using System.Linq;
using CardEffectsScripts.TalentsScripts.Items;
using DisplayScripts;
using UnityEngine;
using Xunit;

public class RetreatTests : ItemTest
{
    // As the board's click on a creature does with the whistle out
    private void Whistle(CreatureInstance creature)
    {
        DecisionManager.Instance.RequestRetreat(creature, true);
        whistle.OnUsedWhistle();
        RunUntil(() => !BattleManager.IsRetreatingCard);
    }

    [Fact]
    public void WhistleSendsCreaturesToTheDiscardPileUntilItsUsesRunOutForTheTurn()
    {
        Battle(retreatsPerTurn: 2);
        var first = Creature(Player, 0);
        var second = Creature(Player, 1);
        var stays = Token(0, staysAfterRetreat: true);
        AddToken(first, stays);
        AddToken(first, Token(0));
        var whistleObject = Get<UnityEngine.GameObject>(whistle, "whistleObject").transform;
        RunFrames(30);

        Whistle(first);
        Assert.Equal(1, whistle.NumberOfUsesLeft);
        Whistle(second);

        Assert.Empty(Player.BoardCreatures);
        Assert.Equal(new[] { first, second }, Player.DiscardPile);
        Assert.Equal(new[] { stays }, first.TokenInstances.ConvertAll(x => x.TokenData));
        Assert.Equal(0, whistle.NumberOfUsesLeft);
        whistle.OpenWhistleButton();
        Assert.False(whistle.IsWhistleEnabled);
        RunFrames(40);
        Assert.Equal(600, whistleObject.localPosition.x, 1);
        battle.OnFinishTurn();
        Assert.Equal(2, whistle.NumberOfUsesLeft);
        RunFrames(40);
        Assert.Equal(0, whistleObject.localPosition.x, 1);
    }

    [Fact]
    public void UndoingARetreatBringsTheCreatureAndTheWhistleUseBack()
    {
        Battle();
        var creature = Creature(Player, 0);
        Whistle(creature);

        DecisionManager.Instance.RequestUndoLastTurn();
        RunFrames(10);

        Assert.Same(creature, Player.BoardCreatures[0]);
        Assert.Empty(Player.DiscardPile);
        Assert.Equal(1, whistle.NumberOfUsesLeft);
    }

    [Fact]
    public void TheEnemysWhistleLeavesThePlayersUndoAsItWas()
    {
        Battle();
        var retreated = Creature(Enemy, 0);
        Creature(Enemy, 1);
        var card = BoardDisplayManager.Instance.GetCardDisplayer(retreated);
        card.transform.SetParent(new GameObject("Slot", typeof(RectTransform)).transform);
        Set(card, ("buttonSelectedHandler", card.gameObject.AddComponent<ButtonSelectedHandler>()));
        var arrow = new GameObject("Enemy arrow", typeof(RectTransform), typeof(LineRenderer));
        arrow.SetActive(false);
        Set(arrow.AddComponent<BezierLineArrow>(), ("arrowHeadPrefab", new GameObject("Arrow head")), ("textPanel", new GameObject()), ("arrowNodeNum", 8));
        var upcoming = Set(new GameObject().AddComponent<UpcomingEnemyDisplayer>(), ("enemyRemainingCounterText", new GameObject().AddComponent<TMPro.TextMeshProUGUI>()));
        upcoming.enabled = false;
        Set(BoardDisplayManager.Instance, ("upcomingEnemyDisplayer", upcoming));
        Set(whistle, ("enemyBezierArrow", arrow));
        Spawn<InputManager>();
        Spawn<SaveManager>(); // a new game's saves: the bestiary is not counted before the tutorial is done
        battle.Progress = BattleManager.BattleProgress.Default; // the enemy's turn

        Run(whistle.SimulateEnemyWhistle(retreated));

        Assert.Single(battle.BattleState.BattleHistory.GetAllTurnsHistory()[0].turnActions.OfType<BattleHistory.LeaveBattleTurnAction>());
        Assert.Empty(battle.BattleStateSnapshots);
    }

    [Fact]
    public void DizzyEnemyAndLastCreaturesCannotBeRetreated()
    {
        Battle();
        var dizzy = Creature(Player, 0);
        AddToken(dizzy, ConstantsManager.BattleConfig.dizzyToken);
        var enemy = Creature(Enemy, 0);
        var retreat = Item(new RetreatItemEffect(), Player);
        Assert.True(whistle.IsOnlyCardLeft(dizzy));

        Use(retreat, dizzy);
        Use(retreat, enemy);
        Assert.Same(dizzy, Player.BoardCreatures[0]);
        Assert.Same(enemy, Enemy.BoardCreatures[0]);
        Assert.Contains(retreat, Player.Items);

        var fine = Creature(Player, 1);
        Assert.False(whistle.IsOnlyCardLeft(dizzy));
        Use(retreat, fine);
        Assert.Equal(new[] { fine }, Player.DiscardPile);
        Assert.Empty(Player.Items);
    }

    [Fact]
    public void RetreatOfACreatureOffTheBoardOrDeadIsRefused()
    {
        Battle();
        var dead = Creature(Player, 0);
        dead.CurrentHealth = 0;
        var inHand = NewCreature();
        inHand.CurrentPlayerState = Player;
        Player.Hand.Add(inHand);

        DecisionManager.Instance.RequestRetreat(inHand, true);
        Assert.False(BattleManager.IsRetreatingCard);
        DecisionManager.Instance.RequestRetreat(dead, true);
        RunUntil(() => !BattleManager.IsRetreatingCard);

        Assert.Same(dead, Player.BoardCreatures[0]);
        Assert.Equal(new[] { inHand }, Player.Hand);
        Assert.Empty(Player.DiscardPile);
    }
}
