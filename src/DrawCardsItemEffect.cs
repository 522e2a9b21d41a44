/*
 * Draws CardsAmount cards for the item's player; when none are drawn, it tells the player why and
 * reports failure.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DrawCardsItemEffect : AbstractItemEffect
{
    public int CardsAmount = 3;
    
    protected override async Task<bool> OnUseItem()
    {
        var cards = await EffectsAPI.DrawCard(CardsAmount);
        if(cards.Count == 0)
        {
            // Hand-full is checked first, so with a full hand and both piles empty only that
            // warning shows; if neither holds, false is returned with no window.
            if(IsHandFull())
            {
                await WindowManager.DisplayOkInformation(ConstantsManager.BattleConfig.handFullWarning);
            }
            else if(IsThereNoCardsToDraw())
            {
                await WindowManager.DisplayOkInformation(ConstantsManager.BattleConfig.noCardsToDrawWarning);
            }

            return false;
        }
        return true;
    }
    
    private bool IsHandFull()
    {
        // Reads the battle's MaxCardsInHand, so this expects the item's player to be in a battle.
        return ItemInstance.CurrentPlayerState.Hand.Count >= ItemInstance.CurrentPlayerState.BattleState.BattleManager.MaxCardsInHand;
    }
    
    private bool IsThereNoCardsToDraw()
    {
        return ItemInstance.CurrentPlayerState.DrawPile.Count == 0 && ItemInstance.CurrentPlayerState.DiscardPile.Count == 0;
    }
}
