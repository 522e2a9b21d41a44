/*
 * When its own attack kills a creature, the owner gains healthGain MaxHealthMutation entries, one
 * per loop pass. It is then healed by the same amount and a notice is shown.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DevourAttackEffect : AbstractAttackEffect
{
    public int healthGain = 2;
    public LocalizedString notificationContent;

    protected override async Task OnAfterCreatureDies(
        CreatureInstance killedCreature,
        DamageContext damageContext
    )
    {
        // Deaths caused by any other damage source are ignored.
        if (damageContext.damageSource != this.AttackInstance)
        {
            return;
        }

        // Increase attack owner max health
        for (int i = 0; i < healthGain; i++)
        {
            AttackOwner.Mutations.Add(new MaxHealthMutation(AttackOwner));
        }
       
        await EffectsAPI.HealCreature(AttackOwner, healthGain);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
