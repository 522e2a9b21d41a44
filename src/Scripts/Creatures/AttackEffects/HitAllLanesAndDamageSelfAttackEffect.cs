/*
 * Hits every enemy creature with this attack's damage, then damages its own owner. After all enemy
 * hits, it plays vfxOnSelf on the owner, deals selfDamageAmount to it without an attack animation,
 * and shows notificationContent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class HitAllLanesAndDamageSelfAttackEffect : AbstractAttackEffect, IReceiveDamageTrigger
{
    public VfxDataScriptableObject vfxOnSelf;
    public int selfDamageAmount = 1;
    public LocalizedString notificationContent;
    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        // Each hit is awaited before the next begins, so enemies are struck one at a time in list
        // order.
        foreach (var enemy in enemies)
        {
            await DamageSpecificCreature(enemy, AttackInstance.AttackDamage);
        }

        EffectsAPI.PlayVfx(vfxOnSelf, AttackOwner, null);
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, selfDamageAmount);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
