/*
 * Raises the priority of the owner's status moves by one. After the owner next uses a move, a
 * message is shown once if such a raise happened. The flag is cleared when the owner is played.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DeviousTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    bool showMessage = false;

    protected override Task OnThisCreaturePlayed()
    {
        showMessage = false;
        return Task.CompletedTask;
    }

    protected override void ModifyThisOwnerAttackPriority(AttackInstance attack, ref int priority)
    {
        if (attack.MoveType == AttackScriptableObject.AttackType.Status)
        {
            priority += 1;
            showMessage = true;
        }
    }

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        if (showMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            showMessage = false;
        }
    }
}
