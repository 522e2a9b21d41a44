/*
 * Heals the owner by exactly the damage its own attack instance dealt to another creature; zero
 * damage, or damage from any other source, heals nothing.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

public class SelfHealBasedOnDamageAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfx;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
	{
		if (damageContext.damageSource == AttackInstance && damageContext.damageValue > 0)
		{
			EffectsAPI.PlayVfx(vfx, AttackOwner, Target);
			await EffectsAPI.HealCreature(AttackOwner, damageContext.damageValue);
		}
	}
}
