/*
 * Discards the owner's whole hand, then draws as many cards as were discarded.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ParadigmShiftAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfx;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        int cardsToDraw = 0;
        // The hand is copied with ToList first, because discarding changes the hand while the loop
        // is running.
        var hand = AttackOwnerPlayerState.Hand.ToList();
        foreach (var creatureInstance in hand)
        {
            await EffectsAPI.DiscardHandCardToDiscardPile(creatureInstance);
            cardsToDraw += 1;
        }
        await UniTask.Delay(100);
        // An empty hand means a count of 0, so no draw is requested.
        if (cardsToDraw > 0)
        {
            await EffectsAPI.DrawCard(cardsToDraw);
        }
    }
}
