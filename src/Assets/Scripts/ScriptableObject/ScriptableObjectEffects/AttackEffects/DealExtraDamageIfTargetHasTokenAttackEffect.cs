/*
 * Boosts its own attack against a victim holding tokenToDetect and queues a notice for after the
 * attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class DealExtraDamageIfTargetHasTokenAttackEffect
    : AbstractAttackEffect,
        IBeforeAttackTrigger
{
    public enum BoostType
    {
        Additive,
        Multiplicative
    }

    public TokenScriptableObject tokenToDetect;
    public int boostAmount = 2;
    public BoostType boostType;

    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        if (damageContext.damageSource != this.AttackInstance)
            return;
        if (!EffectsAPI.HasToken(damageContext.victim, tokenToDetect))
            return;

        // Additive adds boostAmount and Multiplicative multiplies by it. With 3 damage and the
        // default of 2, that gives 5 or 6.
        if (boostType == BoostType.Additive)
        {
            damageContext.damageValue += boostAmount;
        }
        else if (boostType == BoostType.Multiplicative)
        {
            damageContext.damageValue *= boostAmount;
        }

        // The notice is queued to appear after the current attack sequence rather than mid-attack.
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }
}
