/*
 * Adds the owner's current health or speed to its attack's damage and picks a hit effect based on
 * the final damage size.
 */
using System.Threading.Tasks;

public class DealDamageEqualToStatAttackEffect : AbstractAttackEffect, IBeforeAttackTrigger
{
    public enum StatThatDamageWillBeEqualTo
    {
        HP,
        Speed
    }

    public VfxDataScriptableObject weakVfx;
    public VfxDataScriptableObject mediumVfx;
    public VfxDataScriptableObject strongVfx;

    public StatThatDamageWillBeEqualTo statThatDamageWillBeEqualTo;

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        // The stat is added to whatever the modifier already holds.
        statModifier.Add(
            statThatDamageWillBeEqualTo == StatThatDamageWillBeEqualTo.HP
                ? AttackOwner.CurrentHealth
                : AttackOwner.Speed
        );
    }

    protected override Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Only this attack's own damage selects a VFX.
        if (damageContext.damageSource != this.AttackInstance)
        {
            return Task.CompletedTask;
        }

        // Up to 2 damage is weak, 3 to 5 is medium, and above 5 is strong. For example, 4 damage
        // plays mediumVfx.
        if (damageContext.damageValue <= 2)
        {
            EffectsAPI.PlayVfx(weakVfx, Target);
        }
        else if (damageContext.damageValue <= 5)
        {
            EffectsAPI.PlayVfx(mediumVfx, Target);
        }
        else
        {
            EffectsAPI.PlayVfx(strongVfx, Target);
        }
        
        return Task.CompletedTask;
    }
}
