/*
 * Makes the owner heal, retreat and come back as a temporary copy of itself. Using the attack
 * heals the owner and sets shouldClone. At end of turn that flag sends the owner to the discard
 * pile. The after-retreat hook, at priority 20, then places the copy in the slot the owner left.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class CloningAttackEffect : AbstractAttackEffect
{
    public LocalizedString beforeCloneMessage;
    public LocalizedString afterCloneMessage;

    [SerializeField]
    [HideInInspector]
    private bool shouldClone;
    public int selfHealAmount;

    protected override async Task OnUseAttack()
    {
        await EffectsAPI.HealCreature(AttackOwner, selfHealAmount);
        await PlayStatusAttackAnimation();
        shouldClone = true;
        await EffectsAPI.ShowDialogueMessage(beforeCloneMessage);
    }

    protected override async Task OnEndTurn()
    {
        if (!shouldClone)
        {
            return;
        }

        await EffectsAPI.RetreatToDiscardPile(AttackOwner);
    }

    protected override async Task OnAfterRetreatThisCreature(BattlePosition formerPosition)
    {
        if (!shouldClone)
        {
            return;
        }
        // The flag is cleared before placing, so a later retreat does not clone again.
        shouldClone = false;

        CreatureInstance clone = EffectsAPI.GenerateTemporaryCreature(AttackOwner);
        clone.CurrentHealth = AttackOwner.CurrentHealth;
        // The copy loses this attack, matched by AttackData, so it cannot use it.
        clone.RemoveAttack(
            clone.AttackInstances.Find(t => t.AttackData == this.AttackInstance.AttackData)
        );

        int talentOwnerSlotId = formerPosition.slotId;
        BattleManager battleManager = AttackOwnerPlayerState.BattleState.BattleManager;
        await UniTask.Delay(300);
        await battleManager.PlaceCardToBoard(AttackOwnerPlayerState, clone, talentOwnerSlotId);

        await EffectsAPI.ShowDialogueMessage(afterCloneMessage);
    }

    protected override int GetAfterRetreatPriority()
    {
        return 20;
    }
}
