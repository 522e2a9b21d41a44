/*
 * Performs the normal attack and then checks the attack's remaining uses. If none are left, it
 * shows notificationContent and deals a flat 10 damage to each enemy without an attack animation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class IfLimitedUseReachesZeroAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        // This check runs only after the base attack has finished. The value 0 and any negative
        // value both trigger the bonus.
        if (AttackInstance.CurrentNumberOfUses <= 0)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
            foreach (var enemy in enemies)
            {
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, 10);
            }
        }
    }
}
