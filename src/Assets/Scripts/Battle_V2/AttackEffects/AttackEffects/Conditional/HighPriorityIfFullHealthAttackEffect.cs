/*
 * Raises this attack's priority by one while its owner is at full health. It remembers that the
 * priority was raised so that a notification is shown after the attack is used.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class HighPriorityIfFullHealthAttackEffect : AbstractAttackEffect, IBeforeAttackTrigger
{
    public LocalizedString notificationContent;
    
    private bool needToShowMessage;
    
    protected override void ModifyThisOwnerAttackPriority(AttackInstance attack, ref int priority)
    {
        // Priority requests for the owner's other attacks are ignored.
        if (attack != AttackInstance)
        {
            return;
        }
        
        if (AttackOwner.CurrentHealth == AttackOwner.MaxHealth)
        {
            priority += 1;
            // The flag is read later in OnUseAttack, so this priority check has to run before the
            // attack does.
            needToShowMessage = true;
        }
        else
        {
            needToShowMessage = false;
        }
    }

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();

        if (needToShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            // Cleared so the message shows only once for each raised priority.
            needToShowMessage = false;
        }
    }
}
