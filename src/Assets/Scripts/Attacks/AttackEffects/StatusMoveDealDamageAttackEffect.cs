/*
 * Deals a fixed amount of damage to every enemy without the attack animation, and can make the
 * owner die afterwards.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class StatusMoveDealDamageAttackEffect : AbstractAttackEffect
{
    public int damage = 9;

    public VfxDataScriptableObject vfxOnOwner;

    public bool dieAfterUsingMove;

    public UnityEngine.Localization.LocalizedString deathMessage;

    protected override async Task OnUseAttack()
    {
        // Enemies are gathered before the animation and message, so the list is the board as it
        // stood when the move started.
        List<CreatureInstance> targets = EffectsAPI.GetCreatureEnemies(AttackOwner);
        await PlayStatusAttackAnimation(true);
        // With dieAfterUsingMove, the death message comes before the damage and the instant kill
        // after it.
        if (dieAfterUsingMove)
        {
            await EffectsAPI.ShowDialogueMessage(deathMessage);
            await UniTask.Delay(50);
        }
        EffectsAPI.PlayVfx(vfxOnOwner, AttackOwner);
        foreach (var creature in targets)
        {
            _ = await EffectsAPI.DamageCreatureWithoutAttackAnimation(creature, damage);
        }
        if (dieAfterUsingMove)
        {
            await EffectsAPI.InstantKillCreature(AttackOwner);
			await UniTask.Delay(500);
        }
    }
}
