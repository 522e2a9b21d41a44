/*
 * Whenever the owner takes damage and survives, waits briefly, shows a message and damages every
 * enemy one after another, then pauses before returning. Nothing happens when there are no
 * enemies.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class FireAuraTalentEffect : AbstractTalentEffect
{
    public int damage = 1;
    public LocalizedString notificationContent;


    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // A hit that kills the owner triggers nothing.
        if (TalentOwner.CurrentHealth <= 0)
        {
            return;
        }

        var talentOwnerEnemies = EffectsAPI.GetCreatureEnemies(TalentOwner);
        if (talentOwnerEnemies.Count == 0)
        {
            return;
        }

        await UniTask.Delay(100);
        await EffectsAPI.ShowDialogueMessage(notificationContent);

        foreach (var enemy in talentOwnerEnemies)
        {
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, damage);
        }

        await UniTask.Delay(800);
    }
}
