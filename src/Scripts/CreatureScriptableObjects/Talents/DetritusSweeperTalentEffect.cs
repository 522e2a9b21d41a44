/*
 * Counts creature deaths. Each time the countdown reaches zero, it resets the countdown, gives the
 * player an item picked from two levels of weighted loot tables, and announces the item. The
 * countdown and the death total are hidden serialized fields, and a countdown of -1 means it has
 * not been set yet. Creatures owned by player 2 run the countdown but never award items.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class DetritusSweeperTalentEffect : AbstractTalentEffect
{
    /// <summary>
    /// One top-level entry: its weight sets how often its inner item table is chosen.
    /// </summary>
    [System.Serializable]
    public struct GlobalLootTable
    {
        public string tableTitle;
        public ItemLootTable[] itemLootTable;
        public float weight;
    }

    [System.Serializable]
    public struct ItemLootTable
    {
        public ItemScriptableObject item;
        public float weight;
    }

    public GlobalLootTable[] globalLootTable;
    public LocalizedString notificationContent;
    public int numberOfRequiredCreaturesToDie = 5;

    [SerializeField, HideInInspector] private string seed;
    [SerializeField, HideInInspector] private int totalDeadCreatures;
    [SerializeField, HideInInspector] private int creaturesLeftToDie = -1;

    public override void ExtraInitializeLogic()
    {
        Debug.Log($"creaturesLeftToDie is {creaturesLeftToDie}");
        // -1 marks a countdown that was never set; any other value already present is kept.
        if (creaturesLeftToDie == -1)
        {
            creaturesLeftToDie = numberOfRequiredCreaturesToDie;
        }

        RefreshDescription();
    }

    protected override async Task OnAfterCreatureDies(CreatureInstance killedCreature, DamageContext damageContext)
    {
        totalDeadCreatures += 1;
        creaturesLeftToDie -= 1;

        // The countdown resets before the player-2 check, so enemy-owned copies still cycle every
        // numberOfRequiredCreaturesToDie deaths.
        if (creaturesLeftToDie == 0)
        {
            creaturesLeftToDie = numberOfRequiredCreaturesToDie;

            if (TalentOwner.IsPlayer2Creature)
            {
                return;
            }

            ItemScriptableObject itemToGive = PickItem();
            if (itemToGive == null)
            {
                Debug.LogError("Scavenger failed to find an item.");
                return;
            }

            await EffectsAPI.AddItem(itemToGive);
            EffectsAPI.SetLocalizedStringVariable(notificationContent, "item_name", itemToGive.ItemName);
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }

    private ItemScriptableObject PickItem()
    {
        SeededNumberGenerator random = new SeededNumberGenerator(null);
        // The seed joins the owner's unique id with the death total, so the same owner at the same
        // death count gets the same seed.
        seed = $"{TalentOwner.UniqueId}{totalDeadCreatures}";
        random = new SeededNumberGenerator(seed);

        float totalWeight = 0;
        foreach (var table in globalLootTable)
        {
            totalWeight += table.weight;
        }

        if (totalWeight == 0)
        {
            return null;
        }

        // Weighted pick: with weights 1 and 3 and a roll of 2.5, the running sum goes 1 and then
        // 4, so the second table is chosen.
        float randomValue = random.GetRandomFloat(0, totalWeight);
        Debug.Log($"Trying to find loot table with seed {seed} and random value {randomValue}");
        float currentWeight = 0;
        ItemLootTable[] itemLootTable = null;
        foreach (var lootTable in globalLootTable)
        {
            currentWeight += lootTable.weight;
            if (currentWeight >= randomValue)
            {
                itemLootTable = lootTable.itemLootTable;
                break;
            }
        }

        // From here seed is only read by the log line below; the generator is not reseeded.
        seed = randomValue.ToString();

        float totalItemWeight = 0;
        foreach (var item in itemLootTable)
        {
            totalItemWeight += item.weight;
        }

        // A table whose items all weigh 0 yields no item, and the caller logs that as an error.
        if (totalItemWeight == 0)
        {
            return null;
        }

        randomValue = random.GetRandomFloat(0, totalItemWeight);
        Debug.Log($"Trying to find item with seed {seed} and random value {randomValue}");

        currentWeight = 0;
        foreach (var lootTable in itemLootTable)
        {
            currentWeight += lootTable.weight;
            if (currentWeight >= randomValue)
            {
                return lootTable.item;
            }
        }

        return null;
    }

    protected override Task OnUpdate()
    {
        RefreshDescription();
        return Task.CompletedTask;
    }

    private void RefreshDescription()
    {
        TalentInstance.SetDescriptionVariable("creatures_left", creaturesLeftToDie.ToString());
    }
}
