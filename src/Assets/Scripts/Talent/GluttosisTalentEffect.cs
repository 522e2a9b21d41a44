/*
 * Raises the owning creature's max health and speed when it is fed food. This happens when it is
 * healed by an item, in or out of battle, or when it is tamed with one. Each qualifying item adds
 * one MaxHealthMutation and one SpeedMutation, worth 1 each for ordinary food and 2 each for prime
 * food; non-food items do nothing. A message appears only for player-owned creatures.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class GluttosisTalentEffect : AbstractTalentEffect, IUpdateTrigger
    {
        private ItemGivenType itemGivenType;
        public LocalizedString notificationContent;

        protected override async Task OnTameThisCreature(TameContext tameContext)
        {
            ItemInstance usedItem = tameContext.TryGetTamingItem();
            // Taming passes no HealContext, so both heal values read as 0 further down.
            await GainExtraStatsIfCorrectItem(usedItem, null);
        }

        protected override async Task OnAfterThisCreatureGetsHealed(HealContext healContext)
        {
            // Only heals whose source is an item count; any other heal source is ignored.
            if (healContext.healingSource is ItemInstance healingItem)
            {
                await GainExtraStatsIfCorrectItem(healingItem, healContext);
            }
        }

        protected override async Task OnAfterThisCreatureGetsHealedOutsideOfBattle(HealContext healContext)
        {
            await OnAfterThisCreatureGetsHealed(healContext);
        }

        private async Task GainExtraStatsIfCorrectItem(ItemInstance itemUsed, HealContext healContext)
        {
            // A null context, as on taming, gives 0 for both values.
            int healAmount = healContext?.healValue ?? 0;
            int recoveredHpAfterHeal = healContext?.recoveredHpAfterHeal ?? 0;

            if (EvaluateItemType(itemUsed) == ItemGivenType.Food)
            {
                await GainStats(false, healAmount, recoveredHpAfterHeal);
            }
            else if (EvaluateItemType(itemUsed) == ItemGivenType.PrimeFood)
            {
                await GainStats(true, healAmount, recoveredHpAfterHeal);
            }
        }

        private ItemGivenType EvaluateItemType(ItemInstance item)
        {
            if (item == null)
                return ItemGivenType.NonFood;

            if (item.ItemEffect is FoodItemEffect foodItem)
            {
                // If food can't be tamed or has no alimentation...
                if (!foodItem.canTame || foodItem.alimentationType == Alimentation.Type.NoAlimentation)
                {
                    return ItemGivenType.NonFood;
                }

                // If food has a healAmount of 3 and a likedFoodHealAmount of 4 then it is prime food
                if (foodItem.likedFoodHealAmount == 4 && foodItem.healAmount == 3)
                {
                    return ItemGivenType.PrimeFood;
                }

                // Any tameable food that has an alimentation type but not the prime values is
                // ordinary food. Example: healAmount 2 with likedFoodHealAmount 3 gives Food.
                return ItemGivenType.Food;
            }

            return ItemGivenType.NonFood;
        }

        private async Task GainStats(bool isFoodPrime, int foodHealAmount, int recoveredHpAfterHeal)
        {
            // Prime food gives double stats per heal
            int statsPerHeal = isFoodPrime == true ? 2 : 1;

            int additionalMaxHealth = foodHealAmount - recoveredHpAfterHeal;

            // The stat gain does not depend on the heal values; it uses only statsPerHeal.
            TalentOwner.Mutations.Add(new MaxHealthMutation(TalentOwner, statsPerHeal));
            TalentOwner.Mutations.Add(new SpeedMutation(TalentOwner, statsPerHeal));

            if (TalentOwnerPlayerState != null)
            {
                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }
        }

        /// <summary>
        /// How this talent classifies an item; only Food and PrimeFood lead to a stat gain.
        /// </summary>
        private enum ItemGivenType
        {
            NonFood,
            Food,
            PrimeFood
        }
    }
