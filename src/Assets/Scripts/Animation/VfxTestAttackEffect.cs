/*
 * Waits 100 ms, optionally plays the owner's status attack animation, then plays the configured
 * visual effect on the attack owner.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class VfxTestAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfx;
    public bool playStatusAnimation = true;
    protected override async Task OnUseAttack()
    {
        await UniTask.Delay(100);
        if (playStatusAnimation)
        {
            await PlayStatusAttackAnimation(true);
        }
        EffectsAPI.PlayVfx(vfx, AttackOwner);
    }
}
