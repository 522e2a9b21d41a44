/*
 * Sends the owner and all its allies to the discard pile, then draws cardsToDraw cards and shows a
 * message.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class SmokeBombAttackEffect : AbstractAttackEffect, IEndTurnTrigger
{
    public int cardsToDraw = 3;

    public LocalizedString notificationContent;
    
    public VfxDataScriptableObject vfx;

    protected override async Task OnUseAttack()
    {
        EffectsAPI.PlayVfx(vfx, AttackOwner);
        await PlayStatusAttackAnimation(true);
        await UniTask.Delay(100);
        // The owner is appended to the ally list, so it retreats last, after every ally.
        var allCreatures = EffectsAPI.GetCreatureAllies(AttackOwner);
        allCreatures.Add(AttackOwner);
        foreach (var creature in allCreatures)
        {
            await EffectsAPI.RetreatToDiscardPile(creature);
        }
        await UniTask.Delay(100);
        await EffectsAPI.DrawCard(cardsToDraw);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
