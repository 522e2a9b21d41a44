/*
 * Async hooks after an item's use, in battle or on this creature outside battle.
 */
using System.Threading.Tasks;

public interface IAfterUseItemTrigger
{
    Task OnAfterItemUsed(CreatureInstance itemTarget, ItemInstance itemUsed);
    Task OnAfterItemUsedOnThisCreatureOutsideOfBattle(ItemInstance itemUsed);
}
