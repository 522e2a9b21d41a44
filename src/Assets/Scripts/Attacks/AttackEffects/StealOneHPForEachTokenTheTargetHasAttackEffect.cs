/*
 * Damages the target by the total amount of a chosen token it carries, and heals the owner by the
 * same number.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class StealOneHPForEachTokenTheTargetHasAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject tokenToCheckForHPStealing;

    public VfxDataScriptableObject vfx;
    
    public LocalizedString failMessage;

    protected override async Task OnUseAttack()
    {
        // Sums Amount over all matching instances, so stacks of 2 and 3 give 5; Target is read
        // here with no null check.
        var numberOfTokens = Target.TokenInstances
            .Where(x => x.TokenData == tokenToCheckForHPStealing)
            .Aggregate(0, (acc, token) => acc + token.Amount);

        await PlayStatusAttackAnimation(true);

        if (numberOfTokens > 0)
        {
            EffectsAPI.PlayVfx(vfx, AttackOwner, Target);
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, numberOfTokens);
            await EffectsAPI.HealCreature(AttackOwner, numberOfTokens);
        }
        else
        {
            // With no matching tokens, the failure message is queued to show after the attack
            // sequence.
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(failMessage, false);
        }
    }
}
