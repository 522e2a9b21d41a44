/*
 * Multiplies damage by factor in two cases: when the owner damages another creature, and whenever
 * the owner itself is hit. Each case queues its own message; with the default factor of 2, a
 * 5-damage hit becomes 10.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TakesAndDealsDoubleDamageTalentEffect : AbstractTalentEffect
{
    public int factor = 2;
    public LocalizedString takesDoubleDamageMessage;
    public LocalizedString dealsDoubleDamageMessage;
    protected override async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Only damage whose source resolves to the owner is scaled here, so other creatures
        // hurting each other are untouched.
        if (damageContext.damageSource.TryGetSourceCreature() == TalentOwner)
        {
            damageContext.damageValue *= factor;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(dealsDoubleDamageMessage, true);
        }
    }

    protected override async Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        damageContext.damageValue *= factor;
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(takesDoubleDamageMessage, true);
    }
}
