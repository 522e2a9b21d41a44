/*
 * Gives diary event scripts one place to read and change the current run through RunManager, drive
 * the event screen's card selection menu, build essence items, and draw random talents, moves and
 * curses. The player lists are returned and changed in place on RunManager.Instance, so edits made
 * here are the run's state. Random helpers come in two kinds: those taking a
 * SeededNumberGenerator, whose draws depend on that generator, and GetRandomFloat/GetRandomInt,
 * which use Unity's shared random state. Card display methods route through
 * DiaryEventManager.Instance.cardSelectionMenu, so they need that manager to exist in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using DisplayScripts;
using System.Threading.Tasks;
using System.Linq;
using System;
using static AbstractCreatureMutation;

public class DiaryEventAPI
{
    //Below are a bunch of custom functions specific to Diary Events that can be accessed from the API
    public List<CreatureInstance> GetPlayerCreatures()
    {
        // Returns the live list, not a copy, so adding or removing here changes the run's deck
        // directly.
        return RunManager.Instance.PlayerCreatures;
    }

    public List<CreatureInstance> GetPlayerDeadCreatures()
    {
        return RunManager.Instance.PlayerDeadCreatures;
    }

    public List<ItemInstance> GetPlayerItems()
    {
        return RunManager.Instance.PlayerItems;
    }

    public List<ItemInstance> GetPlayerFood()
    {
        // Keeps only items whose data carries a FoodItemEffect that can tame and has an
        // alimentation type other than NoAlimentation; other effect types fail the cast and are
        // dropped.
        return GetPlayerItems().Where(x =>
        {
            var food = x.ItemData.itemEffect as FoodItemEffect;
            return food != null && food.canTame && food.alimentationType != Alimentation.Type.NoAlimentation;
        }).ToList();
    }
    
    public void SetPlayerItems(List<ItemInstance> items)
    {
        // Replaces the list reference, so lists obtained earlier from GetPlayerItems no longer
        // reflect the inventory.
        RunManager.Instance.PlayerItems = items;
    }

    public void Heal(CreatureInstance creature, int amount)
    {
        // Adds the amount through the CurrentHealth setter with no bounds check in this method.
        creature.CurrentHealth += amount;
    }

    public async Task<List<T>> AskForCardSelection<T>(List<T> cards, CardSelectionMenu.MenuSettings menuSettings = null) where T : CardInstance
    {
        return await DiaryEventManager.Instance.cardSelectionMenu.AskForCardSelection(cards, menuSettings);
    }
    
    public void CloseCardSelectionMenu()
    {
        DiaryEventManager.Instance.cardSelectionMenu.ForceCancelSelection();
    }

    public CardSelectionMenu GetCardSelectionMenu()
    {
        return DiaryEventManager.Instance.cardSelectionMenu;
    }
    
    public int GetHighestDangerLevelFromPlayerCreatures()
    {
        // Starting at 0 means an empty deck returns 0; for danger levels 2, 5 and 3 the loop
        // returns 5.
        int highestDangerLevel = 0;
        foreach (var creature in RunManager.Instance.PlayerCreatures)
        {
            if (creature.DangerLevel > highestDangerLevel)
                highestDangerLevel = creature.DangerLevel;
        }

        return highestDangerLevel;
    }

    public ItemInstance GenerateTalentEssence(TalentScriptableObject talentObject)
    {
        var talent = new TalentInstance(talentObject);
        return GenerateTalentEssence(talent);
    }
    
    public ItemInstance GenerateTalentEssence( TalentInstance talent)
    {
        // Builds from the configured talent essence template and relies on its effect being an
        // EssenceItemEffect; the infused talent and essence type are then set on that effect.
        ItemInstance item = new ItemInstance(ConstantsManager.BattleConfig.talentEssence);
        var effect = item.ItemEffect as EssenceItemEffect;
        effect.talentToInfuse = talent;
        effect.essenceType = EssenceItemEffect.EssenceType.Talent;
        return item;
    }

    public ItemInstance GenerateAttackEssence(AttackScriptableObject attackObject)
    {
        var attack = new AttackInstance(attackObject);
        return GenerateAttackEssence(attack);
    }

    public ItemInstance GenerateAttackEssence(AttackInstance attack)
    {
        // Same pattern as the talent essence, using the attack essence template and marking the
        // type as Attack.
        ItemInstance item = new ItemInstance(ConstantsManager.BattleConfig.attackEssence);
        var effect = item.ItemEffect as EssenceItemEffect;
        effect.attackToInfuse = attack;
        effect.essenceType = EssenceItemEffect.EssenceType.Attack;
        return item;
    }

    public bool IsLucky(float successChance, SeededNumberGenerator seededNumberGenerator)
    {
        // Succeeds when the seeded draw is at or below the chance: a draw of 0.25 against a chance
        // of 0.3 is lucky, a draw of 0.4 is not.
        return seededNumberGenerator.GetRandomFloat(0, 1) <= successChance;
    }

    public float GetRandomFloat(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public int GetRandomInt(int min, int max)
    {
        // Unity's integer Range excludes max, so GetRandomInt(0, 3) yields 0, 1 or 2; the float
        // overload above includes both ends.
        return UnityEngine.Random.Range(min, max);
    }

    public void AddItemToPlayerInventory(ItemInstance item)
    {
        RunManager.Instance.PlayerItems.Add(item);
    }

    public void RemoveItemFromPlayerInventory(ItemInstance item)
    {
        RunManager.Instance.PlayerItems.Remove(item);
    }

    public void AddItemToPlayerInventory(ItemScriptableObject item)
    {
        var itemInstance = new ItemInstance(item);
        RunManager.Instance.PlayerItems.Add(itemInstance);
    }

    public void AddCreatureToPlayerDeck(CreatureInstance creature)
    {
        // The creature is added before the refresh so the achievement check and discovery see it
        // in the deck.
        RunManager.Instance.PlayerCreatures.Add(creature);
        RunManager.Instance.RefreshAchievementsBasedOnDeck();
        UnlockablesManager.DiscoverCreature(creature.CreatureData);
    }

    public void RemoveCreatureFromPlayerDeck(CreatureInstance creature)
    {
        RunManager.Instance.PlayerCreatures.Remove(creature);
    }


    public static List<TalentScriptableObject> GetAllCurses()
    {
        // Scans the whole talent index each call and returns a new list, which callers may trim
        // freely.
        return ConstantsManager.TalentIndex.objectList.Values.Where(talent => talent.TalentCategory == TalentScriptableObject.TalentType.Curse).ToList();
    }
    
    public async Task ShowCards<T>(UnityEngine.Localization.LocalizedString title = null, params T[] cards) where T : CardInstance
    {
        // Waits one frame before opening the menu, then opens it with cancelling allowed and a
        // card limit of 0; the returned selection is discarded, so awaiting only waits for the
        // menu's task to finish.
        await Cysharp.Threading.Tasks.UniTask.NextFrame();
        var titleString = title == null ? "" : title.GetLocalizedString();
        await this.AskForCardSelection(new List<T>(cards), new CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 0,
            title = titleString,
        });
    }
    
    public async Task ShowNewlyAddedCards<T>(params T[] cards) where T : CardInstance
    {
        // The show task is started but not awaited yet, so the voice line below can play while the
        // menu opens.
        var showCardsTask = this.ShowCards(ConstantsManager.BattleConfig.creatureAddedTitle, cards);
        
        // The voice plays only when exactly one card is shown and it is a creature, one frame
        // after the menu starts opening.
        if (cards.Length == 1 && cards[0] is CreatureInstance creatureInstance)
        {
            await Cysharp.Threading.Tasks.UniTask.NextFrame();
            SoundsManager.PlayVoiceSound(creatureInstance.CreatureData.PlacedSound);
        }
        
        await showCardsTask;
    }
    
    public CreatureCardDisplayer GetCreatureCardDisplayerFromSelectionMenu(CreatureInstance creatureInstance)
    {
        // Searches the menu's spawned cards for a creature displayer showing this exact creature
        // and returns null when none matches.
        return DiaryEventManager.Instance.cardSelectionMenu.SpawnedCards.Where(card => card.Item2 is CreatureCardDisplayer)
            .Select(card => card.Item2 as CreatureCardDisplayer).FirstOrDefault(card =>
                card.DisplayedCreature == creatureInstance);
    }
    
    public static TalentScriptableObject GetRandomTalent(SeededNumberGenerator seededNumberGenerator,
        List<TalentScriptableObject> blacklistedTalents, int highestPlayerDangerLevel)
    {
        // Draws from talents in the danger range starting at 1 up to the player's highest level
        // plus one, then drops blacklisted talents, curses and zero-weight entries before the
        // weighted seeded pick.
        var talentList = ConstantsManager.TalentIndex.GetTalentsWithDangerLevelInRange(1, highestPlayerDangerLevel + 1);
        talentList.RemoveAll(t => blacklistedTalents.Contains(t));
        talentList.RemoveAll(t => t.TalentCategory == TalentScriptableObject.TalentType.Curse);
        talentList.RemoveAll(t => t.randomnessWeight == 0);
        var randomTalent = talentList.GetRandomWeightedElementWithSeed(seededNumberGenerator, x => x.randomnessWeight);
        // The zero-weight filter leaves negative weights in the list, so a picked talent with
        // weight at or below 0 is turned into null here.
        if (randomTalent != null && randomTalent.randomnessWeight <= 0)
            return null;
        return randomTalent;
    }
    
    public static AttackScriptableObject GetRandomMove(SeededNumberGenerator seededNumberGenerator,
        List<AttackScriptableObject> blacklistedMoves, int highestPlayerDangerLevel)
    {
        //PAY ATTENTION, if you want to exclude attacks from random moves, set their danger level to 0!
        var moveList = ConstantsManager.AttackIndex.GetAttacksWithDangerLevelInRange(highestPlayerDangerLevel, highestPlayerDangerLevel + 1);
        // Unlike talents, the range starts at the player's highest level itself, so with a highest
        // level of 3 the pool is drawn from the range 3 to 4.
        moveList.RemoveAll(m => blacklistedMoves.Contains(m));
        moveList.RemoveAll(m => m.randomnessWeight == 0);
        var randomMove = moveList.GetRandomWeightedElementWithSeed(seededNumberGenerator, x => x.randomnessWeight);
        if (randomMove != null && randomMove.randomnessWeight <= 0)
            return null;
        return randomMove;
    }

    public static void AddRandomCurseToCreature(CreatureInstance creature,SeededNumberGenerator _seededNumberGenerator)
    {
        var curseList = GetAllCurses();
        // Curses the creature already has as talents are excluded so it is not given the same
        // curse twice.
        curseList.RemoveAll(x => creature.TalentInstances.Any(t => t.TalentData == x));
        curseList.RemoveAll(x => x.randomnessWeight == 0);
        var randomCurse = curseList.GetRandomWeightedElementWithSeed(_seededNumberGenerator,x => x.randomnessWeight);
        // The curse is added as a TalentMutation on the creature rather than directly as a talent
        // instance.
        creature.Mutations.Add(new TalentMutation(creature, randomCurse));
    }

    public void ApplyNaturalMutationChance(CreatureInstance creature, string seed = null)
    {
        // ApplyMutations takes a list by ref, so the creature is wrapped in a local one-item list;
        // a reassignment of that list is not seen by the caller, who only observes changes to the
        // creature object itself.
        var creatures = new List<CreatureInstance> { creature };
        BiomeEncounterScriptableObject.ApplyMutations(ref creatures,
            ConstantsManager.BattleConfig, new SeededNumberGenerator(seed));
    }
}
