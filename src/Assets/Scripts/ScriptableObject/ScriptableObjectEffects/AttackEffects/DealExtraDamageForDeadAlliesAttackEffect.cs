/*
 * Counts allies killed since the owner was played and adds additionalDamage per kill, so 3 per
 * kill with 2 kills gives +6.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DealExtraDamageForDeadAlliesAttackEffect : AbstractAttackEffect, IBeforeAttackTrigger
{
    public int additionalDamage = 3;

    [SerializeField]
    private int numberOfAlliesKilled;

    int IBeforeAttackTrigger.Priority => 0;

    protected override Task OnThisCreaturePlayed()
    {
        // Resets on each play so that earlier kills do not carry over.
        numberOfAlliesKilled = 0;

        return Task.CompletedTask;
    }

    protected override Task OnOtherCreatureKilledTarget(
        CreatureInstance killedCreature,
        DamageContext damageContext
    )
    {
        // Only killed creatures on the owner's team raise the count.
        if (EffectsAPI.AreCreaturesOnTheSameTeam(killedCreature, AttackOwner))
        {
            numberOfAlliesKilled++;
        }

        return Task.CompletedTask;
    }

    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        int damageToApply = additionalDamage * numberOfAlliesKilled;
        statModifier.Add(damageToApply);
    }
}
