/*
 * Strikes back at the enemy opposite a damaged creature whenever the owner or one of its allies
 * survives damage. After a short delay, a message and the vfx, it deals a fixed amount to that
 * enemy without an attack animation.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class EternalCycleTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    public int damage = 2;
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        if (!EffectsAPI.AreCreatureAllies(TalentOwner, damageContext.victim))
        {
            return;
        }

        await DealDamageIfNeeded(damageContext);
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        await DealDamageIfNeeded(damageContext);
    }

    private async Task DealDamageIfNeeded(DamageContext damageContext)
    {
        // A victim left at zero or less health triggers nothing.
        if (damageContext.victim.CurrentHealth <= 0)
        {
            return;
        }

        CreatureInstance opposingEnemy = EffectsAPI.GetOpposingEnemy(damageContext.victim);

        if (opposingEnemy == null)
        {
            return;
        }

        // Damage that came from a talent of this kind is ignored, so these talents cannot keep
        // answering each other's hits in a loop.
        if (damageContext.damageSource is TalentInstance talentSource && talentSource.TalentEffect is EternalCycleTalentEffect)
        {
            return;
        }

        await UniTask.Delay(150);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        EffectsAPI.PlayVfx(vfx, opposingEnemy, null);
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(opposingEnemy, damage);
    }
}
