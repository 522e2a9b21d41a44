using CardEffectsScripts.TalentsScripts;
using CardEffectsScripts.TalentsScripts.Items;
using Xunit;

public class TamingTests : ItemTest
{
    // Likes meat, doesn't mind fish, dislikes berries
    private const string Wild = "{\"maxHealth\":4,\"likedFood\":1,\"neutralFood\":2}";

    [Fact]
    public void FoodOverAnEnemyShowsTheTamingChanceByTasteAndOverAnAllyItsHeal()
    {
        Battle();
        var enemy = Creature(Enemy, 0, Wild);
        var ally = Creature(Player, 0, Wild);
        var meat = Item(Food(Alimentation.Type.Meat), Player);

        Assert.Equal("<color=#98FEA7>25%</color>", meat.ItemEffect.GetArrowTextCreatureHover(enemy));
        Assert.Equal("18.8%", Item(Food(Alimentation.Type.Fish), Player).ItemEffect.GetArrowTextCreatureHover(enemy));
        Assert.Equal("<color=red>12.5%</color>", Item(Food(Alimentation.Type.Berries), Player).ItemEffect.GetArrowTextCreatureHover(enemy));
        Assert.Equal("<color=#98FEA7>\n+3 <sprite name=hp></color>", meat.ItemEffect.GetArrowTextCreatureHover(ally));
    }

    [Fact]
    public void FailedTameConsumesTheFoodAndItsTokenLowersTheNextChance()
    {
        Battle();
        var enemy = Creature(Enemy, 0, Wild);
        var meat = Item(Food(Alimentation.Type.Meat), Player);
        DifficultyConfig.CurrentDifficulty.tamingChanceMultiplier = 0;

        Use(meat, enemy);

        Assert.Same(enemy, Enemy.BoardCreatures[0]);
        Assert.DoesNotContain(meat, Player.Items);
        Assert.Contains(meat, battle.ItemsUsedInFailedTamingAttempts);
        Assert.True(battle.BattleStateSnapshots.Peek().Metadata.hasFailedTame);
        DifficultyConfig.CurrentDifficulty.tamingChanceMultiplier = 1;
        Assert.Equal(0.25f * 0.15f, battle.GetTamingProbability(enemy, (FoodItemEffect)meat.ItemEffect), 4);
        DecisionManager.Instance.RequestUndoLastTurn();
        RunFrames(10);
        Assert.Empty(enemy.TokenInstances);
        Assert.DoesNotContain(meat, Player.Items);
    }

    [Fact]
    public void ChanceRisesAsHealthFallsAndLikedFoodAtOneHealthIsSure()
    {
        Battle();
        var enemy = Creature(Enemy, 0, Wild);
        var meat = Food(Alimentation.Type.Meat);
        var fish = Food(Alimentation.Type.Fish);
        AddToken(enemy, ConstantsManager.BattleConfig.tamingAttemptToken);

        enemy.CurrentHealth = 2;
        Assert.Equal(0.75f * 0.15f, battle.GetTamingProbability(enemy, meat), 4);
        enemy.CurrentHealth = 1;
        Assert.Equal(0.75f * 0.15f, battle.GetTamingProbability(enemy, fish), 4);
        Assert.Equal(1f, battle.GetTamingProbability(enemy, meat));
    }

    [Fact]
    public void MutationsStackedTokensDifficultyAndTemporaryCreaturesLowerTheChance()
    {
        Battle();
        var enemy = Creature(Enemy, 0, Wild);
        var meat = Food(Alimentation.Type.Meat);
        enemy.ForceAddTokenInstance(new TokenInstance(ConstantsManager.BattleConfig.tamingAttemptToken, new TokenInstance.TokenSettings { Amount = 2 }));
        enemy.Mutations.Add(new SpeedMutation(enemy));
        DifficultyConfig.CurrentDifficulty.tamingChanceMultiplier = 0.5f;

        Assert.Equal(0.25f * 0.85f * 0.15f * 0.15f * 0.5f, battle.GetTamingProbability(enemy, meat), 5);
        enemy.IsTemporary = true;
        Assert.Equal(0f, battle.GetTamingProbability(enemy, meat));
    }

    [Fact]
    public void FoodDoesNotTameWhenTamesRunOutOrTheCreatureIsUntameable()
    {
        Battle();
        var untameable = Creature(Enemy, 0, "{\"maxHealth\":4,\"tamingFactor\":0,\"likedFood\":1}");
        var meat = Item(Food(Alimentation.Type.Meat), Player);

        Use(meat, untameable);

        Assert.Contains(meat, Player.Items);
        Assert.Empty(untameable.TokenInstances);
        Assert.Empty(battle.BattleStateSnapshots);
        Assert.Empty(battle.BattleState.BattleHistory.GetCurrentTurnHistory().turnActions);
        GameModeManager.CurrentRules.maxNumberOfTamesPerRun = 0;
        Assert.Equal("<color=#98FEA7>\n+3 <sprite name=hp></color>", meat.ItemEffect.GetArrowTextCreatureHover(Creature(Enemy, 1, Wild)));
    }
}
