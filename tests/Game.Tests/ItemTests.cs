/*
 * Builds a battle in code for item tests, then checks a cure, food and a damage item. Battle
 * spawns the managers a battle needs, disables the display ones so their frame updates never run,
 * and wires the BattleManager, DecisionManager and RetreatWhistleManager together before running
 * one frame. Creature puts a creature in a board slot and registers a card for it with the board's
 * display. Item creates an item and adds it to its owner's items. Use sends the item through the
 * DecisionManager and waits until it is done. The food and damage tests skip Battle and run the
 * item effect's UseItem coroutine directly, with only a RunManager spawned.
 */
using System;
using System.Collections;
using System.Reflection;
using CardEffectsScripts.TalentsScripts.Items;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// A battle as its scene holds it, less the board's drawing: the managers (display ones kept from their frame updates),
// creatures placed on a side, items owned
public abstract class ItemTest : GameTest
{
    /// <summary>
    /// Set by Battle. Player and Enemy read its BattleState, so they only work after Battle has
    /// run.
    /// </summary>
    protected BattleManager battle;
    /// <summary>
    /// Battle creates this with its own whistle object and two images.
    /// </summary>
    protected RetreatWhistleManager whistle;
    protected PlayerState Player => battle.BattleState.Player1State;
    protected PlayerState Enemy => battle.BattleState.Player2State;

    // The run's constants: one difficulty, the default rules
    protected static BattleConfigScriptableObject Config()
    {
        // One DifficultyData entry is added so that index 0, selected below, has data to read.
        var config = Constants(c =>
        {
            c.difficultyConfig.difficultyData.Add(new DifficultyConfig.DifficultyData());
            c.vfxIndex = ScriptableObject.CreateInstance<VfxIndex>();
            // The taming and dizzy tokens take token types 0 and 1, the same two types the cure
            // test gives its own tokens.
            c.tamingAttemptToken = Token(0, new TamingAttemptTokenEffect());
            c.dizzyToken = Token(1);
        });
        // These statics are assigned on every call, so each test starts at difficulty 0 with fresh
        // default rules.
        DifficultyConfig.currentDifficultyIndex = 0;
        GameModeManager.CurrentRules = new GameRules();
        SoundsManager.SoundsHolder.musicAudioMixer = new AudioMixer();
        return config;
    }

    /// <summary>
    /// retreatsPerTurn is written after Config has replaced CurrentRules, so the new rules keep it.
    /// It defaults to 1.
    /// </summary>
    protected void Battle(int retreatsPerTurn = 1)
    {
        var config = Config();
        GameModeManager.CurrentRules.numberOfRetreatsPerTurn = retreatsPerTurn;
        // Each display manager is disabled as soon as it is spawned. It stays in the scene for
        // lookups, but Unity no longer runs its updates.
        Spawn<DragDropManager>().enabled = false;
        Spawn<UndoButtonDisplayer>().enabled = false;
        Spawn<InventoryDisplayManager>().enabled = false;
        // A second InventoryDisplayManager is spawned with isMainInventoryInstance false, next to
        // the main one.
        Spawn<InventoryDisplayManager>(("isMainInventoryInstance", false)).enabled = false;
        Spawn<DynamicCamera>().enabled = false;
        var board = Spawn<BoardDisplayManager>();
        board.enabled = false;
        // The BattleManager receives the disabled board and the config built above.
        battle = Spawn<BattleManager>(("boardDisplayManager", board), ("battleConfig", config));
        Spawn<DecisionManager>(("battleManager", battle));
        whistle = Spawn<RetreatWhistleManager>(("battleManager", battle), ("whistleObject", new GameObject()),
            ("whistleImage", new GameObject().AddComponent<Image>()), ("whistleOutlineImage", new GameObject().AddComponent<Image>()));
        // One frame lets the spawned components start before the test uses them.
        RunFrames(1);
    }


    /// <summary>
    /// By default the creature has 4 max health. Asset builds the CreatureScriptableObject from the
    /// JSON.
    /// </summary>
    protected static CreatureInstance NewCreature(string json = "{\"maxHealth\":4}") => new CreatureInstance(Asset<CreatureScriptableObject>(json));

    // A creature on the board, its card shown there
    protected static CreatureInstance Creature(PlayerState owner, int slot, string json = "{\"maxHealth\":4}")
    {
        // The owner and the board slot are set together, so the creature and the board agree on
        // where it is. Any creature already in that slot is replaced.
        var creature = NewCreature(json);
        creature.CurrentPlayerState = owner;
        owner.BoardCreatures[slot] = creature;
        var card = new GameObject();
        // The card is made inactive before its components are added, so none of them run frame
        // updates.
        card.SetActive(false);
        var displayer = Set(card.AddComponent<CreatureCardDisplayer>(), ("cardAnimator",
            Set(card.AddComponent<CardAnimator>(), ("cardHolder", new GameObject()), ("cardCanvas", card.AddComponent<Canvas>()))));
        // SpawnedCard is a private nested type, so reflection finds it. Activator builds it from
        // the creature, the displayer, the slot and a flag that is true when the creature is not
        // player 2's.
        var type = typeof(BoardDisplayManager).GetNestedType("SpawnedCard", BindingFlags.NonPublic);
        // This reads the board through BoardDisplayManager.Instance, so Battle must run first to
        // spawn it.
        Get<IList>(BoardDisplayManager.Instance, "spawnedBoardCards").Add(Activator.CreateInstance(type, creature, displayer, slot, !creature.IsPlayer2Creature));
        return creature;
    }

    protected static ItemInstance Item(AbstractItemEffect effect, PlayerState owner = null)
    {
        // No JSON is given, and only the itemEffect field is set.
        var item = new ItemInstance(Asset<ItemScriptableObject>(null, ("itemEffect", effect)));
        item.CurrentPlayerState = owner;
        // With no owner, the item goes into no list. The out-of-battle tests use items this way.
        owner?.Items.Add(item);
        return item;
    }

    /// <summary>
    /// Food heals 1, or 3 when the creature likes its type.
    /// </summary>
    protected static FoodItemEffect Food(Alimentation.Type type) =>
        new FoodItemEffect { alimentationType = type, healAmount = 1, likedFoodHealAmount = 3 };

    /// <summary>
    /// bool.ToString gives "True" or "False", which JSON does not accept, so the flag is
    /// lower-cased.
    /// </summary>
    protected static TokenScriptableObject Token(int type, AbstractTokenEffect effect = null, bool staysAfterRetreat = false) =>
        Asset<TokenScriptableObject>($"{{\"tokenType\":{type},\"stayAfterRetreat\":{staysAfterRetreat.ToString().ToLower()}}}", ("tokenEffect", effect));

    protected static void AddToken(CreatureInstance creature, TokenScriptableObject token) =>
        creature.ForceAddTokenInstance(new TokenInstance(token, null));

    // The item used as the board's click on a creature sends it; done once the battle takes actions again
    protected void Use(ItemInstance item, CreatureInstance target)
    {
        DecisionManager.Instance.RequestUseItem(item, target, true);
        // Runs frames until the battle is neither using an item nor retreating a card, so the
        // assertions see the finished use.
        RunUntil(() => !BattleManager.IsUsingItem && !BattleManager.IsRetreatingCard);
    }
}

public class ItemTests : ItemTest
{
    [Fact]
    public void CureUsedInBattleRemovesNegativeTokensAndIsConsumed()
    {
        Battle();
        var creature = Creature(Player, 0);
        var strength = Token(0);
        // The test expects the cure to remove the type 1 token and keep the type 0 one.
        AddToken(creature, Token(1));
        AddToken(creature, strength);
        var cure = Item(new CureItemEffect(), Player);

        Use(cure, creature);

        Assert.Equal(new[] { strength }, creature.TokenInstances.ConvertAll(x => x.TokenData));
        Assert.DoesNotContain(cure, Player.Items);
        // The newest snapshot's metadata must record that an item was used, and which item.
        var undo = battle.BattleStateSnapshots.Peek().Metadata;
        Assert.True(undo.hasUsedItem);
        Assert.Same(cure, undo.itemUsed);
    }

    [Fact]
    public void FoodOutsideBattleHealsMoreWhenTheCreatureLikesIt()
    {
        Config();
        Spawn<RunManager>();
        // Health starts at 1 of 9, so no heal reaches the cap. The test expects Meat to heal the
        // liked amount (1 + 3 = 4), then Fish the plain amount (4 + 1 = 5).
        var creature = NewCreature("{\"maxHealth\":9,\"likedFood\":1,\"neutralFood\":2}");
        creature.CurrentHealth = 1;

        Assert.True(Run(Item(Food(Alimentation.Type.Meat)).ItemEffect.UseItem(creature)));
        Assert.Equal(4, creature.CurrentHealth);
        Assert.True(Run(Item(Food(Alimentation.Type.Fish)).ItemEffect.UseItem(creature)));
        Assert.Equal(5, creature.CurrentHealth);
    }

    [Fact]
    public void DamageItemCannotKillTheRunsLastCreatureOutsideBattle()
    {
        Config();
        var run = Spawn<RunManager>();
        var last = NewCreature();
        // With this as the run's only creature, 4 damage would take it from 4 health to 0. The
        // item is refused and the health stays at 4.
        run.PlayerCreatures.Add(last);
        var spikes = Item(new DealDamageItemEffect { DamageAmount = 4 });

        Assert.False(Run(spikes.ItemEffect.UseItem(last)));
        Assert.Equal(4, last.CurrentHealth);
        // Once the run has a second creature, the same item is used and the first creature drops
        // to 0.
        run.PlayerCreatures.Add(NewCreature());
        Assert.True(Run(spikes.ItemEffect.UseItem(last)));
        Assert.Equal(0, last.CurrentHealth);
    }
}
