/*
 * Builds enemy creature lists for a biome encounter by weighted random draws from a creature
 * table, checked against a set of constraints. It can also produce the encounter's items and the
 * chain of boss phases. GenerateCreatures makes up to 999 tries. In each try it draws creatures
 * one at a time: it rebuilds the candidate pool from the table, lets every constraint's Filter
 * narrow the pool using a shared FilteringContext, then makes a weighted pick. A try is kept only
 * if every constraint's IsConstraintRespected passes on the finished list. The kept list is then
 * shuffled and, when a battle config is given, randomly mutated. In the non-randomized mode, table
 * entries are taken in order and planned mutations are applied by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "BiomeEncounter", menuName = "ScriptableObjects/Encounters/Biome Encounter", order = 1)]
public partial class BiomeEncounterScriptableObject : ScriptableObject
{
    /// <summary>
    /// Maximum number of tries in GenerateCreatures. HasLegendaryConstraint compares TryNumber
    /// against half of this (499.5), so it stops being enforced from try index 500 on.
    /// </summary>
    private const int numberOfGenerationTries = 999;

    public BiomeSettingsScriptableObject biome;

    /// <summary>
    /// When true, GenerateCreatures returns every table entry in order and ignores
    /// numberOfCreatures, the constraints and the weights.
    /// </summary>
    public bool useListAsIsWithoutRandomization = false;
    public string comment;

    /// <summary>
    /// Its value.entries is the weighted table used for drawing and for tag lookups.
    /// </summary>
    public CreatureTableReference creatureTableReference;
    /// <summary>
    /// Creatures drawn per try, unless a NumberOfCreaturesConstraint in the combined constraint
    /// list overrides it.
    /// </summary>
    public int numberOfCreatures = 10;
    public int numberOfSlots = 3;
    
    [Space(10)]
    public Inventory inventory;

    /// <summary>
    /// Its value is the constraint list GenerateCreatures copies on every try.
    /// </summary>
    public ListConstraintsReference constraintsReference;

    [SerializeReference][HideInInspector]
    public List<Constraint> constraints = new List<Constraint>();

    /// <summary>
    /// Preview filled by GenerateDebugList; it is left null when generation fails.
    /// </summary>
    public List<DebugCreatureInstance> DebugGeneratedList;

    [Space(10)]
    public List<PlannedMutations> plannedMutations = new List<PlannedMutations>();

    [HideInInspector]
    public bool couldNotGenerate;

    /// <summary>
    /// Next link of the boss phase chain walked by GenerateBossPhases. The chain must end in null
    /// or the walk never stops.
    /// </summary>
    public BiomeEncounterScriptableObject nextBossPhase;

    /// <summary>
    /// Passed along with the phase generated from nextBossPhase, so it belongs to the upcoming
    /// phase.
    /// </summary>
    public List<LocalizedString> nextBossPhaseMessage;

    /// <summary>
    /// Resets both outputs first, so a failed run leaves them as null and true rather than showing
    /// stale results. Generation runs without a battle config, so the preview has no random
    /// mutations and gets a fresh random seed.
    /// </summary>
    private void GenerateDebugList()
    {
        couldNotGenerate = false;
        DebugGeneratedList = null;
        List<DebugCreatureInstance> generatedList = new List<DebugCreatureInstance>();

        var creatures = GenerateCreatures();
        if (creatures == null)
        {
            couldNotGenerate = true;
            return;
        }

        // Tags come from the full table, so every drawn creature can be found there.
        creatures.ForEach(c => generatedList.Add(new DebugCreatureInstance(c, creatureTableReference.value.entries)));

        DebugGeneratedList = generatedList;
    }

    /// <summary>
    /// Looks up the first entry whose item is the same asset and returns a new list holding its
    /// tags, so callers cannot alter the entry's tags. If no entry matches, Find returns null and
    /// reading tags throws. The catch logs the creature and every table item, then rethrows the
    /// same exception.
    /// </summary>
    public static List<string> GetCreatureTags(List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> originalTable, CreatureScriptableObject creatureData)
    {
        List<string> result = new List<string>();
        GenericTable<CreatureScriptableObject>.EncounterTableEntry creatureEntry = null;
        try
        {
            creatureEntry = originalTable.Find(c => c.item == creatureData);
            var creatureTags = creatureEntry.tags;
            result.AddRange(creatureTags);
        }
        catch
        {
            Debug.LogError($"Could not find tags for {creatureData} - creatureEntry - {creatureEntry}");
            foreach (var entry in originalTable)
            {
                Debug.LogError($"CreatureEntry: {entry.item}");
            }

            throw;
        }

        return result;
    }

    /// <summary>
    /// Exact, case-sensitive string match. It throws through GetCreatureTags if the creature is not
    /// in the given list.
    /// </summary>
    public static bool CreatureHasTag(List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> creaturesToChooseFrom, CreatureScriptableObject creatureData, string tag)
    {
        var creatureTags = GetCreatureTags(creaturesToChooseFrom, creatureData);
        return creatureTags.Contains(tag);
    }

    /// <summary>
    /// Per-try state shared by all constraints. originalTable stays the full table,
    /// creaturesToChooseFrom is reset before each pick and narrowed by filters, selectedCreatures
    /// grows by one per pick, and TryNumber is the zero-based try index.
    /// </summary>
    public class FilteringContext
    {
        public readonly List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> originalTable;
        public List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> creaturesToChooseFrom;
        public List<CreatureInstance> selectedCreatures = new List<CreatureInstance>();

        public int TryNumber { get; private set; }

        public FilteringContext(List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> originalTable, int tryNumber)
        {
            this.originalTable = originalTable;
            this.creaturesToChooseFrom = new List<GenericTable<CreatureScriptableObject>.EncounterTableEntry>(originalTable);
            this.TryNumber = tryNumber;
        }
    }

    /// <summary>
    /// Filter runs before every pick and only sees the creatures chosen so far, so it steers the
    /// draw without guaranteeing the result. IsConstraintRespected runs once on the finished list
    /// and decides whether the try is kept.
    /// </summary>
    [Serializable]
    public abstract class Constraint
    {
        public abstract void Filter(FilteringContext filteringContext);

        public abstract bool IsConstraintRespected(FilteringContext filteringContext);

        /// <summary>
        /// Turns a range into rich text. For example, (2,4) gives "Between
        /// &lt;color=green&gt;2&lt;/color&gt; and &lt;color=green&gt;4&lt;/color&gt;", and (3,3)
        /// gives just "&lt;color=green&gt;3&lt;/color&gt;".
        /// </summary>
        public string DisplayRange(Vector2Int range)
        {
            if (range.x != range.y)
            {
                return $"Between <color=green>{range.x}</color> and <color=green>{range.y}</color>";
            }
            else
            {
                return $"<color=green>{range.x}</color>";
            }
        }
    }

    /// <summary>
    /// Requires the number of chosen creatures with exactly dangerLevel to lie in
    /// amount.x..amount.y, both ends inclusive.
    /// </summary>
    [Serializable]
    public class DangerLevelConstraint : Constraint
    {
        [SerializeField]
        public int dangerLevel;
        public Vector2Int amount;

        public override void Filter(FilteringContext filteringContext)
        {
            int foundCreatures = filteringContext.selectedCreatures.FindAll(c => c.DangerLevel == dangerLevel).Count;

            // Snapshot of the pool taken before filtering. It is restored if filtering empties the
            // pool, so a pick still happens and the final check decides.
            var workaround = new List<GenericTable<CreatureScriptableObject>.EncounterTableEntry>(filteringContext.creaturesToChooseFrom);

            // The upper bound is reached, so no more of this level may be drawn. For example, with
            // amount (1,2) and two already chosen, the level is removed from the pool.
            if (foundCreatures >= amount.y)
            {
                filteringContext.creaturesToChooseFrom.RemoveAll(c => c.item.DangerLevel == dangerLevel);
            }

            // Below the minimum, so only this level may be drawn. If amount.x > amount.y, both
            // branches can fire and empty the pool, which triggers the restore below.
            if (foundCreatures < amount.x)
            {
                filteringContext.creaturesToChooseFrom.RemoveAll(c => c.item.DangerLevel != dangerLevel);
            }

            if (filteringContext.creaturesToChooseFrom.Count == 0)
            {
                filteringContext.creaturesToChooseFrom = workaround;
            }
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            int foundCreatures = filteringContext.selectedCreatures.FindAll(c => c.DangerLevel == dangerLevel).Count;

            return foundCreatures >= amount.x && foundCreatures <= amount.y;
        }
    }

    [Serializable]
    public class DangerLevelRangeConstraint : Constraint
    {
        /// <summary>
        /// Both bounds are inclusive. Unlike DangerLevelConstraint, the pool is not restored, so a
        /// range matching no allowed entry empties it.
        /// </summary>
        public int minimumDangerLevel;
        public int maximumDangerLevel;

        public override void Filter(FilteringContext filteringContext)
        {
            filteringContext.creaturesToChooseFrom.RemoveAll(c => c.item.DangerLevel < minimumDangerLevel || c.item.DangerLevel > maximumDangerLevel);
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            return filteringContext.selectedCreatures.TrueForAll(c => c.DangerLevel >= minimumDangerLevel && c.DangerLevel <= maximumDangerLevel);
        }
    }

    [Serializable]
    public class BlacklistConstraint : Constraint
    {
        /// <summary>
        /// Compared by asset reference, both against pool items and against each chosen creature's
        /// data.
        /// </summary>
        public List<CreatureScriptableObject> blacklistedCreatures = new List<CreatureScriptableObject>();

        public override void Filter(FilteringContext filteringContext)
        {
            filteringContext.creaturesToChooseFrom.RemoveAll(c => blacklistedCreatures.Contains(c.item));
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            return filteringContext.selectedCreatures.TrueForAll(c => !blacklistedCreatures.Contains(c.CreatureData));
        }
    }

    [Serializable]
    public class LimitDuplicatesConstraint : Constraint
    {
        /// <summary>
        /// Allows maxDuplicates + 1 copies of the same creature asset. For example, with 1, two
        /// copies pass the final check and three fail it.
        /// </summary>
        public int maxDuplicates = 1;

        public override void Filter(FilteringContext filteringContext)
        {
            var creaturesToRemove = filteringContext.selectedCreatures
                .GroupBy(c => c.CreatureData)
                .Where(g => g.Count() > maxDuplicates + 1)
                .Select(g => g.Key)
                .ToList();

            filteringContext.creaturesToChooseFrom.RemoveAll(c => creaturesToRemove.Contains(c.item));
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            return filteringContext.selectedCreatures
                .GroupBy(c => c.CreatureData)
                .All(g => g.Count() <= maxDuplicates + 1);
        }
    }

    /// <summary>
    /// Counts chosen creatures carrying tag (read from the original table) and requires that count
    /// to be in amount.x..amount.y, inclusive.
    /// </summary>
    [Serializable]
    public class TagConstraint : Constraint
    {
        [Tag]
        public string tag;
        public Vector2Int amount;

        public override void Filter(FilteringContext filteringContext)
        {
            int foundTagCreatures = 0;
            filteringContext.selectedCreatures.ForEach(c => { if (CreatureHasTag(filteringContext.originalTable, c.CreatureData, tag)) { foundTagCreatures++; } });

            // The tag lookups below search this copy rather than the list RemoveAll is changing.
            // The copy is never restored, so an emptied pool makes the draw fail.
            var workaround = new List<GenericTable<CreatureScriptableObject>.EncounterTableEntry>(filteringContext.creaturesToChooseFrom);

            // The maximum is reached, so tagged entries are removed. Below the minimum, only
            // tagged entries are kept.
            if (foundTagCreatures >= amount.y)
            {
                filteringContext.creaturesToChooseFrom.RemoveAll(c => CreatureHasTag(workaround, c.item, tag));
            }

            if (foundTagCreatures < amount.x)
            {
                filteringContext.creaturesToChooseFrom.RemoveAll(c => !CreatureHasTag(workaround, c.item, tag));
            }
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            int foundTagCreatures = 0;
            filteringContext.selectedCreatures.ForEach(c => { if (CreatureHasTag(filteringContext.originalTable, c.CreatureData, tag)) { foundTagCreatures++; } });

            return foundTagCreatures >= amount.x && foundTagCreatures <= amount.y;
        }
    }

    [Serializable]
    public class NumberOfCreaturesConstraint : Constraint
    {
        /// <summary>
        /// GenerateCreatures draws exactly this many creatures instead of numberOfCreatures. If
        /// several such constraints are present, the last one in the list sets the count, and each
        /// one still checks the total against its own maximum.
        /// </summary>
        public int maxNumberOfCreatures = 10;

        public override void Filter(FilteringContext filteringContext)
        {
            // Should not change anything
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            return filteringContext.selectedCreatures.Count <= maxNumberOfCreatures;
        }
    }

    [Serializable]
    public class MinFoodPreferenceConstraint : Constraint
    {
        public int minimumCount = 1;
        public Alimentation.Type likedFood;

        public override void Filter(FilteringContext filteringContext)
        {
            
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            return filteringContext.selectedCreatures.Where(x => Alimentation.GetFoodCompatibility(x, likedFood) == Alimentation.FoodCompatibility.Liked).Count() >= minimumCount;
        }
    }

    /// <summary>
    /// With needLegendary true, at least one Fullscreen creature is required; with false, none is
    /// allowed.
    /// </summary>
    [Serializable]
    public class HasLegendaryConstraint : Constraint
    {
        public bool needLegendary = false;

        public override void Filter(FilteringContext filteringContext)
        {
            // Once satisfied (for example, one Fullscreen already chosen when needed), the pool is
            // left alone for the remaining picks.
            if (IsConstraintRespected(filteringContext))
            {
                return;
            }

            var newCreaturesToChooseFrom = new List<GenericTable<CreatureScriptableObject>.EncounterTableEntry>(filteringContext.creaturesToChooseFrom);

            // When a legendary is needed, Normal cards are dropped so Fullscreen and any other
            // card types remain. Otherwise Fullscreen cards are dropped. The narrowed pool is used
            // only if something is left.
            CreatureScriptableObject.CreatureCardType typeToRemove = needLegendary ? CreatureScriptableObject.CreatureCardType.Normal : CreatureScriptableObject.CreatureCardType.Fullscreen;
            newCreaturesToChooseFrom.RemoveAll(x => x.item.CardType == typeToRemove);

            if (newCreaturesToChooseFrom.Count > 0)
            {
                filteringContext.creaturesToChooseFrom = newCreaturesToChooseFrom;
            }
        }

        public override bool IsConstraintRespected(FilteringContext filteringContext)
        {
            // From try 500 on, this returns true. That disables both the final check and, through
            // the early return in Filter, the narrowing.
            if (filteringContext.TryNumber >= (numberOfGenerationTries / 2.0f))
            {
                return true;
            }

            if (needLegendary)
            {
                return filteringContext.selectedCreatures.Any(c => c.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen);
            }
            else
            {
                return !filteringContext.selectedCreatures.Any(c => c.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen);
            }
        }
    }

    /// <summary>
    /// Fixed changes for one creature position in the non-randomized list.
    /// </summary>
    [Serializable]
    public struct PlannedMutations
    {
        [Min(0)]
        public int extraHealth;
        [Min(0)]
        public int extraSpeed;

        public List<AttackScriptableObject> extraMoves;
        public List<AttackScriptableObject> extraMovesWithoutMutation;
        public List<TalentScriptableObject> extraTalents;
        public List<TalentScriptableObject> extraTalentsWithoutMutation;
        public List<TalentScriptableObject> removedTalents;
        public List<AttackScriptableObject> removedMoves;

        /// <summary>
        /// When set, seed replaces the generator's seed for this position. The position index is
        /// still appended.
        /// </summary>
        public bool forceSeed;
        public string seed;

        /// <summary>
        /// Assigned unconditionally at the end of ApplyMutationsToCreature, so an entry left at its
        /// default writes 0.
        /// </summary>
        public float tamingFactorMultiplier;

        public void ApplyMutationsToCreature(CreatureInstance creature)
        {
            if (this.extraHealth > 0)
            {
                creature.Mutations.Add(new MaxHealthMutation(creature, this.extraHealth));
                // Health is refilled after the max health increase, so the creature starts at the
                // new maximum.
                creature.CurrentHealth = creature.MaxHealth;
            }
            if (this.extraSpeed > 0)
            {
                creature.Mutations.Add(new SpeedMutation(creature, this.extraSpeed));
            }
            if (this.extraMoves != null)
            {
                foreach (var move in this.extraMoves)
                {
                    // only add the move if the creature doesn't already have it
                    if (!creature.AttackInstances.Any(a => a.AttackData == move))
                    {
                        creature.Mutations.Add(new AttackMutation(creature, move));
                    }
                }
            }
            if (this.extraMovesWithoutMutation != null)
            {
                foreach (var move in this.extraMovesWithoutMutation)
                {
                    // Unlike extraMoves, this path has no duplicate check and is not recorded in
                    // Mutations.
                    creature.AddNonMutationMove(new AttackInstance(move, creature, false));
                }
            }
            if (this.extraTalents != null)
            {
                foreach (var talent in this.extraTalents)
                {
                    // only add the talent if the creature doesn't already have it
                    if (!creature.TalentInstances.Any(t => t.TalentData == talent))
                    {
                        creature.Mutations.Add(new TalentMutation(creature, talent));
                    }
                }
            }
            if (this.extraTalentsWithoutMutation != null)
            {
                foreach (var talent in this.extraTalentsWithoutMutation)
                {
                    creature.AddNonMutationTalent(new TalentInstance(talent, creature, false));
                }
            }
            if (this.removedTalents != null)
            {
                foreach (var talent in this.removedTalents)
                {
                    // Removes only the first matching instance for each listed talent. The same
                    // applies to moves below.
                    creature.RemoveTalent(creature.TalentInstances.Where(x => x.TalentData == talent).FirstOrDefault());
                }
            }
            if (this.removedMoves != null)
            {
                foreach (var move in this.removedMoves)
                {
                    creature.RemoveAttack(creature.AttackInstances.Where(x => x.AttackData == move).FirstOrDefault());
                }
            }

            creature.TamingFactorMultiplier = this.tamingFactorMultiplier;
        }
    }

    /// <summary>
    /// Called through the asset's field, so replacing null lists below changes the stored struct
    /// rather than a copy.
    /// </summary>
    [Serializable]
    public struct Inventory
    {
        public List<ItemScriptableObject> items;
        public List<AttackScriptableObject> moveSyringes;
        public List<TalentScriptableObject> talentSyringes;

        public List<ItemInstance> GenerateItems()
        {
            DiaryEventAPI api = new DiaryEventAPI();
            List<ItemInstance> result = new List<ItemInstance>();
            
            // Any exception is logged, and the items built before it are still returned.
            try
            {
                if (items == null)
                {
                    items = new List<ItemScriptableObject>();
                }
                if (moveSyringes == null)
                {
                    moveSyringes = new List<AttackScriptableObject>();
                }
                if (talentSyringes == null)
                {
                    talentSyringes = new List<TalentScriptableObject>();
                }

                foreach (var item in this.items)
                {
                    result.Add(new ItemInstance(item));
                }
                foreach (var moveSyringe in this.moveSyringes)
                {
                    result.Add(api.GenerateAttackEssence(moveSyringe));
                }
                foreach (var talentSyringe in this.talentSyringes)
                {
                    result.Add(api.GenerateTalentEssence(talentSyringe));
                }
            }
            catch (Exception ex)
            {
                // The exception text usually already contains the stack trace, so it may appear
                // twice in the log.
                Debug.LogError($"Error generating encounter items: {ex} {ex.StackTrace}");
            }

            return result;
        }
    }

    public class DebugCreatureInstance
    {
        private CreatureScriptableObject creature;
        private List<string> tagsList = new List<string>();

        public Sprite image;
        public string creatureName;
        public int dangerLevel;

        private string tags
        {
            get
            {
                return String.Join(", ", tagsList);
            }
        }

        public DebugCreatureInstance(CreatureInstance creatureInstance, List<GenericTable<CreatureScriptableObject>.EncounterTableEntry> originalTable)
        {
            this.creature = creatureInstance.CreatureData;
            this.dangerLevel = creatureInstance.DangerLevel;
            // Shows the name followed by the food preference names in parentheses, for the
            // inspector preview.
            this.creatureName = creatureInstance.CreatureName + " (" + Alimentation.GetFoodPreferenceNames(creatureInstance) + ")";
            this.image = creatureInstance.CreatureIllustration.illustration;
            this.tagsList = BiomeEncounterScriptableObject.GetCreatureTags(originalTable, creatureInstance.CreatureData);
        }
    }
}

///// CREATURE GENERATION LOGIC

public partial class BiomeEncounterScriptableObject
{
    /// <summary>
    /// Both optional arguments may be null: a missing generator gets a GUID seed, and a missing
    /// config skips random mutations. Returns null when a pick finds an empty pool, or after every
    /// try fails its checks.
    /// </summary>
    public List<CreatureInstance> GenerateCreatures(BattleConfigScriptableObject battleConfig = null, SeededNumberGenerator seededNumberGenerator = null, List<Constraint> additionalConstraints = null)
    {
        // Non-randomized mode skips constraints and retries entirely.
        if (useListAsIsWithoutRandomization)
        {
            return GetBasicNonRandomizedList(battleConfig, seededNumberGenerator);
        }

        for (int j = 0; j < numberOfGenerationTries; j++)
        {
            // A fresh context per try, so creatures chosen in a failed try are discarded.
            FilteringContext filteringContext = new FilteringContext(creatureTableReference.value.entries, j);
            

            // Copies the constraint list so that additionalConstraints are never appended to the
            // shared asset list.
            var constraintsWithAdditional = new List<Constraint>(this.constraintsReference.value);
            if (additionalConstraints != null)
            {
                constraintsWithAdditional.AddRange(additionalConstraints);
            }

            // Created once and then reused by later tries, so each retry draws new numbers from
            // the same sequence.
            if (seededNumberGenerator == null)
            {
                seededNumberGenerator = new SeededNumberGenerator(Guid.NewGuid().ToString());
            }

            int actualNumberOfCreatures = numberOfCreatures;
            foreach (var constraint in constraintsWithAdditional)
            {
                if (constraint is NumberOfCreaturesConstraint numberOfCreaturesConstraint)
                {
                    actualNumberOfCreatures = numberOfCreaturesConstraint.maxNumberOfCreatures;
                }
            }

            for (int i = 0; i < actualNumberOfCreatures; i++)
            {
                // The pool is rebuilt from the full table before every pick, so filters always
                // start from all entries rather than from the previous pick's narrowed pool.
                filteringContext.creaturesToChooseFrom = new List<GenericTable<CreatureScriptableObject>.EncounterTableEntry>(creatureTableReference.value.entries);
                // Remove first the indisponible monsters
                filteringContext.creaturesToChooseFrom.RemoveAll(c => !c.item.IsAllowedToAppear());

                // All constraints filter the list of creatures to choose from
                constraintsWithAdditional.ForEach(c => c.Filter(filteringContext));

                 // Get total weight of all creatures
                float totalWeight = 0.0f;
                // Weights are summed after filtering, so removed entries have no chance.
                filteringContext.creaturesToChooseFrom.ForEach(c => totalWeight += c.Weight);

                //Get a random number between 0 and the total of the weights
                float number = seededNumberGenerator.GetRandomFloat(0.0f, totalWeight);
                // Walks the pool adding weights. For example, with weights 2, 3 and 5 and a draw
                // of 4, the running total is 2 and then 5, so the second entry is chosen.
                float cpt = 0.0f;

                // At his point we should have a filtered list of creatures

                // Loop through each creatureEntry until we get beyond the random value experssed in terms of weight
                GenericTable<CreatureScriptableObject>.EncounterTableEntry selectedEncounterEntry = null;
                foreach (GenericTable<CreatureScriptableObject>.EncounterTableEntry entry in filteringContext.creaturesToChooseFrom)
                {
                    cpt += entry.Weight;
                    if (cpt >= number)
                    {
                        selectedEncounterEntry = entry;
                        break;
                    }
                }

                // This happens when filtering left the pool empty. The whole generation ends with
                // null here, without trying again.
                if (selectedEncounterEntry == null)
                {
                    Debug.LogError("Impossible to generate with these parameters!");
                    return null;
                }

                // Each creature gets the generator seed plus its position. For example, seed "abc"
                // at position 2 becomes "abc2".
                CreatureInstance creature = new CreatureInstance(selectedEncounterEntry.item, seededNumberGenerator.Seed + i.ToString());

                filteringContext.selectedCreatures.Add(creature);
            }

            if (constraintsWithAdditional.TrueForAll(c => c.IsConstraintRespected(filteringContext)))
            {
                // Shuffles with random sort keys, so the final order does not reflect draw order.
                // This also advances the generator before mutations.
                filteringContext.selectedCreatures = filteringContext.selectedCreatures.OrderBy(c => seededNumberGenerator.GetRandomFloat(0, 1000)).ToList();

                if (battleConfig != null)
                {
                    // Mutations are rolled only on the accepted list, never on discarded tries.
                    ApplyMutations(ref filteringContext.selectedCreatures, battleConfig, seededNumberGenerator);
                }

                return filteringContext.selectedCreatures;
            }
        }

        // Reached only after every try produced a list that failed at least one check.
        Debug.LogError("Impossible to generate with these parameters!");
        return null;
    }

    /// <summary>
    /// Walks the nextBossPhase chain and generates one phase per link. Each link's
    /// GenerateCreatures is called without arguments, so every phase gets its own GUID seed and no
    /// random mutations.
    /// </summary>
    public List<PlayerState.BossPhase> GenerateBossPhases(BattleConfigScriptableObject battleConfig = null, SeededNumberGenerator seededNumberGenerator = null)
    {
        var result = new List<PlayerState.BossPhase>();

        var currentBiomeEncounter = this;
        while (currentBiomeEncounter.nextBossPhase != null)
        {
            var bossPhase = new PlayerState.BossPhase(currentBiomeEncounter.nextBossPhase.GenerateCreatures(), currentBiomeEncounter.nextBossPhaseMessage);
            result.Add(bossPhase);
            currentBiomeEncounter = currentBiomeEncounter.nextBossPhase;
        }

        return result;
    }

    public List<ItemInstance> GenerateItems()
    {
        return inventory.GenerateItems();
    }

    /// <summary>
    /// One creature per table entry in table order. Weights, IsAllowedToAppear and
    /// numberOfCreatures play no part here.
    /// </summary>
    private List<CreatureInstance> GetBasicNonRandomizedList(BattleConfigScriptableObject battleConfig = null, SeededNumberGenerator seededNumberGenerator = null)
    {
        List<CreatureInstance> creatures = new List<CreatureInstance>();

        if (seededNumberGenerator == null)
        {
            seededNumberGenerator = new SeededNumberGenerator(Guid.NewGuid().ToString());
        }

        int iteration = 0;
        foreach (GenericTable<CreatureScriptableObject>.EncounterTableEntry entry in creatureTableReference.value.entries)
        {
            // creatures.Count equals the current position, so entry N gets plannedMutations[N]
            // when the list is long enough.
            PlannedMutations? mutations = plannedMutations.Count > creatures.Count ? plannedMutations[creatures.Count] : null;
            string seed = mutations?.forceSeed == true ? mutations?.seed : seededNumberGenerator.Seed;

            // Seeds are the chosen base seed plus the position, for example "s0", "s1", and so on.
            CreatureInstance creature = new CreatureInstance(entry.item, seed + iteration.ToString());
            mutations?.ApplyMutationsToCreature(creature);

            creatures.Add(creature);
            iteration++;
        }

        return creatures;
    }

    /// <summary>
    /// For each creature, rolls up to four independent mutations in a fixed order from the shared
    /// generator. Reordering them, or changing when a roll is skipped, changes the results for the
    /// same seed. Health is refilled afterwards.
    /// </summary>
    public static void ApplyMutations(ref List<CreatureInstance> creatures, BattleConfigScriptableObject battleConfig, SeededNumberGenerator seededNumberGenerator)
    {
        float GetRandomMutationChance()
        {
            return seededNumberGenerator.GetRandomFloat(0.0f, 1.0f);
        }

        void TryMutationSpeed(CreatureInstance creature)
        {
            float random = GetRandomMutationChance();
            // Chance = config chance × creature multiplier × difficulty multiplier. For example,
            // 0.1 × 2 × 1.5 = 0.3, so a roll below 0.3 adds the mutation.
            float mutationChance = battleConfig.speedMutationChance * creature.CreatureData.MutationChanceMultiplier;

            mutationChance *= DifficultyConfig.CurrentDifficulty.mutationChanceMultiplier;

            if (random < mutationChance)
            {
                var mutation = new SpeedMutation(creature);
                creature.Mutations.Add(mutation);
            }
        }

        void TryMutationMaxHealth(CreatureInstance creature)
        {
            float random = GetRandomMutationChance();
            float mutationChance = battleConfig.maxHealthMutationChance * creature.CreatureData.MutationChanceMultiplier;

            mutationChance *= DifficultyConfig.CurrentDifficulty.mutationChanceMultiplier;

            if (random < mutationChance)
            {
                var mutation = new MaxHealthMutation(creature);
                creature.Mutations.Add(mutation);
            }
        }

        void TryMutationAttack(CreatureInstance creature)
        {
            var attackIndex = battleConfig.attackIndex;

            // Get the danger level of the creature
            var dangerLevel = 0;
            // Uses the highest danger level among the creature's attacks, or 0 if it has none.
            foreach (var attackInstance in creature.AttackInstances)
            {
                if (attackInstance.AttackData.dangerLevel > dangerLevel)
                {
                    dangerLevel = attackInstance.AttackData.dangerLevel;
                }
            }

            // Get all attacks with the same danger level as the creature
            List<AttackScriptableObject> possibleAttacks = new List<AttackScriptableObject>();
            // The delta is inclusive. For example, level 2 with delta 1 collects attacks of levels
            // 2 and 3.
            for (int i = 0; i <= battleConfig.attackMutationDangerLevelDelta; i++)
            {
                var attacks = attackIndex.GetAttacksByDangerLevel(dangerLevel + i);
                possibleAttacks.AddRange(attacks);
            }

            // Filter out the attacks that the creature already has
            possibleAttacks.RemoveAll(a => creature.AttackInstances.Any(a2 => a2.AttackData == a));

            // If there are no possible attacks, return
            if (possibleAttacks.Count == 0)
            {
                // Returns before rolling, so no random number is used when there are no
                // candidates.
                return;
            }
            float random = GetRandomMutationChance();
            float mutationChance = battleConfig.attackMutationChance * creature.CreatureData.MutationChanceMultiplier;

            mutationChance *= DifficultyConfig.CurrentDifficulty.mutationChanceMultiplier;

            if (random < mutationChance)
            {
                // Choose a random attack
                AttackScriptableObject attack = possibleAttacks.GetRandomWeightedElementWithSeed(seededNumberGenerator, x => x.randomnessWeight);
                AttackMutation attackMutation = new AttackMutation(creature, attack);

                creature.Mutations.Add(attackMutation);
            }
        }

        void TryMutationTalent(CreatureInstance creature)
        {
            // Candidates come from the talent index queried with bounds 1 and the creature's
            // danger level + 1. Talents the creature already has and Curse talents are then
            // removed.
            List<TalentScriptableObject> possibleTalants = battleConfig.talentIndex.GetTalentsWithDangerLevelInRange(1, creature.DangerLevel + 1).ToList();
            possibleTalants.RemoveAll(t => creature.TalentInstances.Any(t2 => t2.TalentData == t));

            // Remove Curse talents from the list
            possibleTalants.RemoveAll(t => t.TalentCategory == TalentScriptableObject.TalentType.Curse);

            // If there are no possible talents, return
            if (possibleTalants.Count == 0)
            {
                // As with attacks, no random number is used when the candidate list is empty.
                return;
            }

            float random = GetRandomMutationChance();
            float mutationChance = battleConfig.talentMutationChance * creature.CreatureData.MutationChanceMultiplier;

            mutationChance *= DifficultyConfig.CurrentDifficulty.mutationChanceMultiplier;

            if (random < mutationChance)
            {
                // Choose a random talent
                var possibleTalentinstances = possibleTalants;
                // The weighted pick uses the same generator, so it also advances the sequence.
                var talent = possibleTalentinstances.GetRandomWeightedElementWithSeed(seededNumberGenerator, t => t.randomnessWeight);
                TalentMutation talentMutation = new TalentMutation(creature, talent);

                creature.Mutations.Add(talentMutation);
            }
        }

        foreach (var creature in creatures)
        {
            TryMutationSpeed(creature);
            TryMutationMaxHealth(creature);
            TryMutationAttack(creature);
            TryMutationTalent(creature);
            // Health is refilled after a possible max health mutation, so every creature starts at
            // full health.
            creature.CurrentHealth = creature.MaxHealth;
        }
    }
}
