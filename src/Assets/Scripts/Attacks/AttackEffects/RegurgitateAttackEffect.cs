/*
 * Gives the player an item when the move is used, and keeps the move unselectable until this
 * creature has been fed. Using the move runs the base attack, then, for creatures not owned by
 * player 2, adds itemToAdd and shows a message. Feeding this creature a food item that can tame
 * sets canUseMove, which lifts the selection block. Battle start, end of turn and end of battle
 * each clear the flag, so the creature must be fed again before the next use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class RegurgitateAttackEffect : AbstractAttackEffect
{
	public ItemScriptableObject itemToAdd;

	public LocalizedString notificationContent;

	[SerializeField] private bool canUseMove;

	private ItemGivenType itemGivenType;

	protected override async Task OnUseAttack()
	{
		await base.OnUseAttack();
		// Creatures owned by player 2 still run the base attack but give no item and show no
		// message.
		if (AttackOwner.IsPlayer2Creature)
		{
			return;
		}
		await EffectsAPI.AddItem(itemToAdd);
		await EffectsAPI.ShowDialogueMessage(notificationContent);
	}

    protected override Task OnAfterItemUsedOnThisCreature(ItemInstance itemUsed)
    {
		// Food and PrimeFood both unlock the move; the difference between them is not used here.
		if (EvaluateItemType(itemUsed) != ItemGivenType.NonFood)
		{
            canUseMove = true;
		}

        return Task.CompletedTask;
    }

    /// <summary>
    /// A null item, a non-food item, and food that cannot tame or has no alimentation type all
    /// count as NonFood.
    /// </summary>
    private ItemGivenType EvaluateItemType(ItemInstance item)
    {
        if (item == null)
        {
            return ItemGivenType.NonFood;
        }

        FoodItemEffect foodEffect = item.ItemEffect as FoodItemEffect;
        if (foodEffect != null)
        {
            if (!foodEffect.canTame || foodEffect.alimentationType == Alimentation.Type.None)
            {
                return ItemGivenType.NonFood;
            }

            // Only the exact pair of 4 liked heal and 3 heal counts as prime; any other taming
            // food, such as 3 and 2, is plain Food.
            if (foodEffect.likedFoodHealAmount == 4 && foodEffect.healAmount == 3)
            {
                return ItemGivenType.PrimeFood;
            }
            else
            {
                return ItemGivenType.Food;
            }
        }

        // If the item does not match any of the above, consider it normal item/no food
        return ItemGivenType.NonFood;
    }

    protected override void ModifyThisOwnerAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers)
    {
        // Only this effect's own attack instance is blocked; the owner's other attacks are left
        // alone.
        if(AttackInstance != attack)
        {
            return;
        }

		if (canUseMove)
		{
			return;
		}

		// Adding the attack instance as a blocker keeps the move unselectable while canUseMove is
		// false.
		attackSelectionBlockers.Add(AttackInstance);
    }

    protected override Task OnBattleStart(BattleState battleState)
    {
		canUseMove = false;
        return Task.CompletedTask;
    }

	protected override Task OnEndTurn()
	{
		canUseMove = false;
		return Task.CompletedTask;
	}

	protected override Task OnEndBattle()
	{
		canUseMove = false;
		return Task.CompletedTask;
	}

	private enum ItemGivenType
	{
		NonFood,
		Food,
		PrimeFood
	}
}
