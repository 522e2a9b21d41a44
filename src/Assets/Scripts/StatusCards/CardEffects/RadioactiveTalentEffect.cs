/*
 * Adds extraDamage to the owner's attacks that come from mutations. It shows a notification after
 * such a mutation move is used, but only when the move is of the Attack type.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class RadioactiveTalentEffect : AbstractTalentEffect
{
    [SerializeField]
    public int extraDamage;

    [SerializeField]
    private LocalizedString notificationContent;

    protected override void ModifyThisOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
        // The bonus applies to every mutation move, while the message below is limited to the
        // Attack move type.
        if (attack.IsFromMutation)
        {
            statModifier.Add(extraDamage);
        }
    }

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        if (move.IsFromMutation && move.MoveType == AttackScriptableObject.AttackType.Attack)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
