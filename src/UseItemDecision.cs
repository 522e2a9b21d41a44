/*
 * Applies an item to a creature through BattleManager.UseItemOnCreature and, for player 1, keeps
 * the undo history in step with the outcome. A snapshot is saved before the attempt. A failed use
 * discards it, and a successful use tags the top snapshot with the item.
 */
using DisplayScripts;
using UnityEngine;



public class UseItemDecision : AbstractDecision
{
    private ItemInstance item;
    private CreatureInstance target;
    private bool isPlayer1;

    public UseItemDecision(ItemInstance item, CreatureInstance target, bool isPlayer1) {
        this.item = item;
        this.target = target;
        this.isPlayer1 = isPlayer1;
    }

    public override async void ApplyDecision(BattleState state)
    {
        BattleState.BattleStateSnapshot preActionSnapshot = null;

        if (isPlayer1) {
            // Save state in case we want to undo situation
            preActionSnapshot = SaveUndoSnapshot(state);
            // IsUsingItem is static and is set only for player 1, but it is reset after every item
            // use by either side.
            BattleManager.IsUsingItem = true;
        }

        var successfullyActed = await state.BattleManager.UseItemOnCreature(item, target);

        if (isPlayer1 && preActionSnapshot != null)
        {
            // Remove snapshot if the action was not successful (so user did not use an action)
            if (!successfullyActed)
            {
                // The snapshot is popped only if the pre-action snapshot is still on top, so a
                // snapshot pushed during the await is left in place.
                state.BattleManager.BattleStateSnapshots.TryPeek(out BattleState.BattleStateSnapshot top);
                if (top == preActionSnapshot)
                {
                    state.BattleManager.BattleStateSnapshots.Pop();
                }
            }
            else
            {
                // Update metadata
                state.BattleManager.BattleStateSnapshots.TryPeek(out BattleState.BattleStateSnapshot top);
                // The metadata goes on whichever snapshot is on top after the await.
                if (top != null)
                {
                    top.Metadata.hasUsedItem = true;
                    top.Metadata.itemUsed = item;
                }
            }
        }

        BattleManager.IsUsingItem = false;
    }
}
