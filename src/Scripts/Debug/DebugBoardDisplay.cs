/*
 * Sets up a quick test battle when its scene is played alone in the editor, and holds hand-run
 * helpers for poking at battle displays. Start caches the board display, the BattleManager on this
 * same object, the card selection menu and the tamed-creature display, then schedules deck
 * generation 0.2 seconds later. Deck generation loads the biome look, builds the enemy deck and
 * then the player deck, and passes each to DecisionManager.RequestInitializeBattle. The other
 * helpers read the live BattleState, so they need a battle whose boards or draw pile already hold
 * creatures.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;

public class DebugBoardDisplay : MonoBehaviour
{
    BoardDisplayManager boardDisplayManager;

    BattleManager battleManager;
    
    /// <summary>
    /// Biome whose appearance is loaded onto the board before the debug decks are built.
    /// </summary>
    [SerializeField] private BiomeSettingsScriptableObject _biomeSettingsScriptableObject;
    
    /// <summary>
    /// Pool that random player and enemy creatures are drawn from; the tamed, victory and selection
    /// helpers also take its first entry, so for them it must not be empty.
    /// </summary>
    public List<CreatureScriptableObject> _creatureScriptableObjects;
    
    /// <summary>
    /// These counts apply only when the matching useDefined flag is off; when it is on, the length
    /// of the defined list decides the deck size.
    /// </summary>
    public int numberOfCardsForPlayer = 5;
    public int numberOfCardsForEnemy = 6;
    public bool useDefinedPlayerCreatures = false;
    public List<CreatureScriptableObject> playerCreatures;

    public bool useDefinedEnemyCreatures = false;
    public List<CreatureScriptableObject> enemyCreatures;
    /// <summary>
    /// Boss phases for the enemy; each non-empty list becomes one BossPhase, with the second-phase
    /// list added before the third.
    /// </summary>
    public List<CreatureScriptableObject> secondPhaseCreatures;
    public List<CreatureScriptableObject> thirdPhaseCreatures;
    /// <summary>
    /// When set, this encounter's generated creatures and items replace the enemy creatures and
    /// items built from the fields above.
    /// </summary>
    [SerializeField] public BiomeEncounterScriptableObject enemyBiomeEncounter;
    
    /// <summary>
    /// Base item: both sides get a fixed number of copies of it, and the selection menu test is
    /// filled with it.
    /// </summary>
    public ItemScriptableObject _itemScriptableObject;

    public FullscreenCreatureBarDisplayer _fullscreenCreatureBarDisplayer;
    /// <summary>
    /// Second bar used for the enemy side, shown flipped when both bars are displayed together.
    /// </summary>
    public FullscreenCreatureBarDisplayer _fullscreenCreatureBarDisplayer2;
    
    public GameObject gameManager;
    public TamedCreatureDisplay tamedCreatureDisplay;
    
    private CardSelectionMenu cardSelectionMenu;
    
    void Start()
    {
        boardDisplayManager = FindFirstObjectByType<BoardDisplayManager>();
        battleManager = GetComponent<BattleManager>();
        cardSelectionMenu = FindFirstObjectByType<CardSelectionMenu>();
        tamedCreatureDisplay = TamedCreatureDisplay.Instance;

        // Deferred rather than run inside Start, so by the time the check runs, the Start of every
        // object loaded with the scene has already run.
        DOVirtual.DelayedCall(0.2f, GenerateDecksIfBattleHasntStarted);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Z))
        {
        }
    }

    private void GenerateDecksIfBattleHasntStarted()
    {
        // Decks are generated only in the editor with a single scene loaded; in every other case
        // it just logs and returns.
        if (SceneManager.sceneCount > 1 || !Application.isEditor)
        {
            Debug.Log("Not generating debug decks because there are more than 1 scenes loaded");
            return;
        }
        
        // If a battle has already started, nothing is loaded or generated.
        if (!battleManager.HasBattleStarted)
        {
            FindFirstObjectByType<BoardAppearanceManager>().LoadBiomeAppearance(_biomeSettingsScriptableObject);
            // The enemy deck is requested before the player deck.
            GenerateEnemyDeck();
            GeneratePlayerDeck();
        }
    }

    private void GeneratePlayerDeck()
    {
        // Create a set of cards for the player
        List<CreatureInstance> cardSet1 = new List<CreatureInstance>();
        // A defined list is used as is, duplicates included; otherwise numberOfCardsForPlayer
        // random picks are made, and these may repeat the same creature.
        if (useDefinedPlayerCreatures)
        {
            foreach (CreatureScriptableObject creature in playerCreatures)
            {
                cardSet1.Add(new CreatureInstance(creature));
            }
        }
        else
        {
            for (int i = 0; i < numberOfCardsForPlayer; i++)
            {
                cardSet1.Add(new CreatureInstance(_creatureScriptableObjects.GetRandomElement()));
            }
        }
        
        // Create a list of items for the player
        List<ItemInstance> itemSet = new List<ItemInstance>();
        // Player items are two copies of the base item, then one of every indexed item except the
        // attack and talent essences, with no cap, unlike the enemy's.
        for (int i = 0; i < 2; i++)
        {
            itemSet.Add(new ItemInstance(_itemScriptableObject));
        }
        foreach (ItemScriptableObject item in ConstantsManager.ItemIndex.objectList.Values)
        {
            if (item != ConstantsManager.BattleConfig.attackEssence && item != ConstantsManager.BattleConfig.talentEssence)
            {
                itemSet.Add(new ItemInstance(item));
            }
        }

        // The player gets an empty boss phase list.
        DecisionManager.Instance.RequestInitializeBattle(isPlayer1: true, cardSet1, itemSet, new List<PlayerState.BossPhase>());
    }

    private void GenerateEnemyDeck()
    {
        // Create a set of cards for the enemy
        List<CreatureInstance> cardSet2 = new List<CreatureInstance>();

        // Same choice as for the player: the defined list, or numberOfCardsForEnemy random picks
        // from the pool.
        if (useDefinedEnemyCreatures)
        {
            foreach (CreatureScriptableObject creature in enemyCreatures)
            {
                cardSet2.Add(new CreatureInstance(creature));
            }
        }
        else
        {
            for (int i = 0; i < numberOfCardsForEnemy; i++)
            {
                cardSet2.Add(new CreatureInstance(_creatureScriptableObjects.GetRandomElement()));
            }
        }

        // A phase is added only when its list is non-empty, so with no second-phase creatures but
        // some third-phase ones, the third list becomes the only phase.
        List<List<CreatureInstance>> phaseCreatures = new List<List<CreatureInstance>>();
        List<CreatureInstance> secondPhaseCards = new List<CreatureInstance>();
        foreach (CreatureScriptableObject creature in secondPhaseCreatures)
        {
            secondPhaseCards.Add(new CreatureInstance(creature));
        }

        if (secondPhaseCards.Count > 0)
        {
            phaseCreatures.Add(secondPhaseCards);
        }
        
        List<CreatureInstance> thirdPhaseCards = new List<CreatureInstance>();
        foreach (CreatureScriptableObject creature in thirdPhaseCreatures)
        {
            thirdPhaseCards.Add(new CreatureInstance(creature));
        }
        
        if (thirdPhaseCards.Count > 0)
        {
            phaseCreatures.Add(thirdPhaseCards);
        }

        // Create a list of items for the enemy
        List<ItemInstance> itemSet = new List<ItemInstance>();
        var itemCounter = ConstantsManager.ItemIndex;
        int itemAddedCounter = 0;
        
        // Add 3 of the base item
        itemSet.Add(new ItemInstance(_itemScriptableObject));
        itemSet.Add(new ItemInstance(_itemScriptableObject));
        itemSet.Add(new ItemInstance(_itemScriptableObject));
        
        // After the 3 base copies, at most 8 indexed items are added, so the enemy holds at most
        // 11 items; skipped essences do not count toward the 8.
        foreach (ItemScriptableObject item in itemCounter.objectList.Values)
        {
            if (itemAddedCounter >= 8)
                break;
            if (item != ConstantsManager.BattleConfig.attackEssence && item != ConstantsManager.BattleConfig.talentEssence)
            {
                itemSet.Add(new ItemInstance(item));
                itemAddedCounter++;
            }
        }

        // The encounter overrides creatures and items only; the boss phases still come from the
        // phase lists built above.
        if (enemyBiomeEncounter != null)
        {
            var generatedCreatures = enemyBiomeEncounter.GenerateCreatures();
            var generatedItems = enemyBiomeEncounter.GenerateItems();

            cardSet2 = generatedCreatures;
            itemSet = generatedItems;
        }

        // Request to initialize battle for the second player
        DecisionManager.Instance.RequestInitializeBattle(isPlayer1: false, cardSet2, itemSet,
            phaseCreatures.ConvertAll(x => new PlayerState.BossPhase(x)));
    }

    /// <summary>
    /// Being async void, its caller does not wait, and the log fires only once the tamed menu's
    /// task completes.
    /// </summary>
    private async void DebugTamedMenu()
    {
        await tamedCreatureDisplay.ShowCreatureTamedMenu(new CreatureInstance(_creatureScriptableObjects[0]));
        Debug.Log("Finished tamed menu");
    }

    private void DebugVictoryScreen()
    {
        // Opens the victory panel with one new creature from the pool's first entry and the
        // current battle state.
        VictoryPanelDisplay.Instance.ShowVictoryPanel(new List<CreatureInstance>()
        {
            new CreatureInstance(_creatureScriptableObjects[0])
        }, battleManager.BattleState);
    }

    private void TestAttackAnimation()
    {
        // Both sides' first board creatures are read, so each board needs at least one creature;
        // only player 1's creature is animated, with 0 as the second argument.
        var creature1 = battleManager.BattleState.Player1State.BoardCreatures[0];
        var creature2 = battleManager.BattleState.Player2State.BoardCreatures[0];
        
        boardDisplayManager.PlayMoveTowardsTargetAnimation(creature1, 0);
    }

    private async void DebugSelectionMenu()
    {
        List<CardInstance> cardOptions = new List<CardInstance>();
        // Offers 16 cards, 15 copies of the base item plus one creature, and caps the selection at
        // 2.
        for (int i = 0; i < 15; i++)
        {
            cardOptions.Add(new ItemInstance(_itemScriptableObject));
        }

        cardOptions.Add(new CreatureInstance(_creatureScriptableObjects[0]));
        
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 2
        };
        menuSettings.title = "Select cards";
        var selectedCards = await cardSelectionMenu.AskForCardSelection(cardOptions, menuSettings);

        // Builds a comma-separated list of names that keeps the trailing separator, e.g. "Received
        // result: A, B, ".
        var listString = "Received result: ";
        foreach (var card in selectedCards)
        {
            listString += card.CardName + ", ";
        }
        
        Debug.Log(listString);
    }
    
    private void ShowFullscreenCreature(bool flipped = false)
    {
        CreatureInstance creature = battleManager.BattleState.Player1State.BoardCreatures[0];
        // Shows player 1's first board creature with its first attack; flipped mirrors the bar.
        _fullscreenCreatureBarDisplayer.ShowCreatureAttackBar(creature, creature.AttackInstances[0], flipped);
    }
    
    private void ShowBothFullscreenCreatures()
    {
        CreatureInstance creature = battleManager.BattleState.Player1State.BoardCreatures[0];
        CreatureInstance creature2 = battleManager.BattleState.Player2State.BoardCreatures[0];
        
        // Both bars are given a null attack, and the enemy's bar on the second displayer is
        // flipped.
        _fullscreenCreatureBarDisplayer.ShowCreatureAttackBar(creature, null);
        _fullscreenCreatureBarDisplayer2.ShowCreatureAttackBar(creature2, null, true);
    }
    
    private void GiveMutations()
    {
        // Targets the first creature in player 2's draw pile, so that pile must not be empty; the
        // talent mutation takes the first indexed talent whose effect is a
        // RegenerationTalentEffect, or null when none matches.
        var creature = battleManager.BattleState.Player2State.DrawPile.First();
            creature.Mutations.Add(new MaxHealthMutation(creature));
            creature.Mutations.Add(new SpeedMutation(creature));
            creature.Mutations.Add(
                new TalentMutation(creature,
                    ConstantsManager.TalentIndex.objectList.Values.Where(x => x.talentEffect is RegenerationTalentEffect).FirstOrDefault()));
            
        Debug.Log("Mutations given");
    }
}   
