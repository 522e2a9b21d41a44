/*
 * Food item that either tries to tame an enemy creature or heals the target. OnUseItem tames when
 * the target belongs to another player in a battle and both the item and the run rules allow a
 * tame; otherwise it heals if healing is enabled. Either path can first grant a seeded random
 * talent or attack mutation. The heal amount depends on full-heal, liked-food and rule
 * multipliers. Hover text shows either the taming probability or the heal, tinted by how much the
 * creature likes this food.
 */
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class FoodItemEffect : AbstractItemEffect
    {
        public int healAmount;
        public int likedFoodHealAmount;
        public Alimentation.Type alimentationType;


        public bool canTame = true;
        public bool canHeal = true;
        public bool instantlyJoinDeckOnTame;

        public bool fullHeal;

        public bool giveRandomMutation;

        /// <summary>
        /// Returned unchanged by the virtual multiplicator getters below, whatever the creature;
        /// subclasses can override those getters per creature.
        /// </summary>
        [SerializeField] private float tamingEffectivenessMultiplicator = 1;

        [SerializeField] private float neutralOrDislikeTamingEffectivenessMultiplicator = 1;

        public LocalizedString mutatedFoodMessage;

        protected override async Task<bool> OnUseItem()
        {
            // Both checks run before branching; if either fails, the item falls through to the
            // healing path.
            bool isTargetTameableByThisPlayer = IsTargetTameableByThisPlayer(Target);
            bool isAllowedToTameWithThisItem = IsAllowedToTameWithThisItem();

            if (isTargetTameableByThisPlayer && isAllowedToTameWithThisItem)
            {
                if (Target.TamingFactor == 0) // Don't just check if the creature is tameable, also check TamingFactor, so that creatures that can't be tamed with any food or specific foods can't be tamed.
                    return false;

                if (giveRandomMutation)
                    await GiveMutation(Target);

                // The heal amount is computed with isForTame true, so the rule multiplier is told
                // this is a tame. A failed tame leaves a token on the target.
                bool tameSucceeded = await _BattleManager.TameCreatureWithItem(Target, ItemInstance, GetHealAmountBasedOnCreature(Target, true), instantlyJoinDeckOnTame);

                if (!tameSucceeded) // Add taming failure token to explain why creature is not being tamed
                    await EffectsAPI.AddToken(Target, ConstantsManager.BattleConfig.tamingAttemptToken);
            }
            else
            {
                // On the healing path, an item that can't heal returns false before granting any
                // mutation.
                if (!canHeal)
                    return false;

                if (giveRandomMutation)
                    await GiveMutation(Target);

                SoundsManager.PlaySound(SoundsManager.SoundsHolder.useFood);
                await HealTarget(GetHealAmountBasedOnCreature(Target, false));
            }

            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// Starts from healAmount and replaces it with the missing health under fullHeal (max 20 at
        /// 12 gives 8), or else with likedFoodHealAmount when the food is liked. fullHeal wins over
        /// liked food. The result then passes through the battle rule multiplier.
        /// </summary>
        private int GetHealAmountBasedOnCreature(CreatureInstance creature, bool isForTame)
        {
            int finalHealAmount = healAmount;

            if (fullHeal)
            {
                finalHealAmount = creature.MaxHealth - creature.CurrentHealth;
            }
            else if (Alimentation.GetFoodCompatibility(creature, alimentationType) == Alimentation.FoodCompatibility.Liked)
            {
                finalHealAmount = likedFoodHealAmount;
            }

            return BattleManager.GetHealingAmountAfterRuleMultiplicator(finalHealAmount, isForTame);
        }

        public virtual float GetLikedFoodTamingEffectivenessMultiplicator(CreatureInstance creature)
        {
            return tamingEffectivenessMultiplicator;
        }

        public virtual float GetNeutralOrDislikedFoodTamingEffectivenessMultiplicator(CreatureInstance creature)
        {
            return neutralOrDislikeTamingEffectivenessMultiplicator;
        }

        public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
        {
            string arrowText = "";

            BattleManager battleManager = hoveredCreature.CurrentPlayerState?.BattleState?.BattleManager;

            if (IsTargetTameableByThisPlayer(hoveredCreature) && IsAllowedToTameWithThisItem())
            {
                // The 0 to 1 probability becomes a percent rounded to one decimal: 0.4567 gives
                // 45.67, which is times ten 456.7, rounded to 457, then divided by ten to 45.7.
                float tamingProbability = battleManager.GetTamingProbability(hoveredCreature, this) * 100;
                tamingProbability = Mathf.Round(tamingProbability * 10f) / 10f;

                arrowText += $"{tamingProbability}%";
            }
            else if (canHeal)
            {
                // Heal text starts on a new line; fullHeal shows "All" rather than a number.
                if (fullHeal)
                    arrowText += $"\nAll <sprite name=hp>";
                else
                    arrowText += $"\n+{GetHealAmountBasedOnCreature(hoveredCreature, false)} <sprite name=hp>";
            }
            else
            {
                return "";
            }

            // The colour wraps the whole text; neutral food leaves it uncoloured.
            Alimentation.FoodCompatibility foodCompatibility =
                Alimentation.GetFoodCompatibility(hoveredCreature, alimentationType);
            if (foodCompatibility == Alimentation.FoodCompatibility.Liked)
            {
                arrowText = "<color=#98FEA7>" + arrowText + "</color>";
            }
            else if (foodCompatibility == Alimentation.FoodCompatibility.Disliked)
            {
                arrowText = "<color=red>" + arrowText + "</color>";
            }

            return arrowText;
        }

        /// <summary>
        /// True only inside a battle and for a creature whose player state differs from the item
        /// holder's; outside battle, nothing is tameable.
        /// </summary>
        private bool IsTargetTameableByThisPlayer(CreatureInstance creature)
        {
            if (creature.CurrentPlayerState?.BattleState?.BattleManager == null)
                return false;

            return !(ItemInstance.CurrentPlayerState == creature.CurrentPlayerState);
        }

        /// <summary>
        /// The run's remaining-tames limit applies when the item has no player state or belongs to
        /// player 1; for any other state, only canTame decides.
        /// </summary>
        private bool IsAllowedToTameWithThisItem()
        {
            // Don't limit the number of tames for editor mode
            if (ItemInstance.CurrentPlayerState == null ||
                ItemInstance.CurrentPlayerState == ItemInstance.CurrentPlayerState.BattleState.Player1State)
                if (GameModeManager.CurrentRules.GetNumberOfTamesLeft() <= 0)
                    return false;

            return canTame;
        }

        private async Task GiveMutation(CreatureInstance creature)
        {
            // The seed combines the creature id and the item hash, plus turn count and the
            // holder's item count when in battle, so identical conditions repeat the same
            // mutation.
            string mutationSeed = creature.UniqueId + ItemInstance.GetHashCode();
            if (_BattleManager != null && ItemInstance.CurrentPlayerState != null)
                mutationSeed += _BattleManager.BattleState.TurnCount +
                                ItemInstance.CurrentPlayerState.Items.Count;

            SeededNumberGenerator seededNumberGenerator = new SeededNumberGenerator(mutationSeed);
            float rnd = seededNumberGenerator.GetRandomFloat(0, 1);
            // The owner name is set before branching because both branches show the same message.
            EffectsAPI.SetLocalizedStringVariable(mutatedFoodMessage, "owner_name", creature.CreatureName);


            if (rnd > 0.5f)
            {
                TalentScriptableObject t = DiaryEventAPI.GetRandomTalent(seededNumberGenerator,
                    creature.TalentInstances.ConvertAll(x => x.TalentData), creature.DangerLevel);
                if (t == null)
                    return;
                creature.Mutations.Add(new TalentMutation(creature, t));

                EffectsAPI.SetLocalizedStringVariable(mutatedFoodMessage, "ability", t.TalentName);
                await EffectsAPI.ShowDialogueMessage(mutatedFoodMessage);
            }
            else
            {
                // The attack danger cap is the highest danger level among current attacks, or 1
                // for a creature with none.
                int maxDangerLevel = creature.AttackInstances.Count > 0
                    ? creature.AttackInstances.Max(x => x.AttackData.dangerLevel)
                    : 1;
                AttackScriptableObject attack = DiaryEventAPI.GetRandomMove(seededNumberGenerator,
                    creature.AttackInstances.ConvertAll(x => x.AttackData), maxDangerLevel);

                if (attack == null)
                    return;

                creature.Mutations.Add(new AttackMutation(creature, attack));

                EffectsAPI.SetLocalizedStringVariable(mutatedFoodMessage, "ability", attack.AttackName);
                await EffectsAPI.ShowDialogueMessage(mutatedFoodMessage);
            }
        }
    }
}
