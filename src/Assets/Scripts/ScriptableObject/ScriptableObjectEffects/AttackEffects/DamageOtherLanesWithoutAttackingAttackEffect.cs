/*
 * Resolves the normal hit, then plays vfx on the target and deals damageAmount to each of the
 * target's allies without animation. It ends with a 200 ms pause.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

public class DamageOtherLanesWithoutAttackingAttackEffect
    : AbstractAttackEffect,
        IReceiveDamageTrigger
{
    public int damageAmount = 1;

    public VfxDataScriptableObject vfx;

    protected override async Task OnUseAttack()
    {
        // The target's allies are read before the main hit resolves.
        var otherEnemies = EffectsAPI.GetCreatureAllies(Target);

        await base.OnUseAttack();

        EffectsAPI.PlayVfx(vfx, Target);
        foreach (CreatureInstance enemy in otherEnemies)
        {
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, damageAmount);
        }
        await UniTask.Delay(200);
    }
}
