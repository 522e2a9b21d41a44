/*
 * Restores uses of limited-use attacks on the owner and its allies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class RefreshLimitedUseAttackEffect : AbstractAttackEffect
{
    public bool fullyRestoreUses = true;
    public int usesToRestore = 1;
    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> targets = EffectsAPI.GetCreatureAllies(AttackOwner);
        // The owner is added to the ally list so that its own attacks are refreshed too.
        targets.Add(AttackOwner);
        await PlayStatusAttackAnimation(true);
        foreach (var target in targets)
        {
            foreach (var attackInstance in target.AttackInstances)
            {
                // Only limited-use attacks below their maximum are touched, and this attack itself
                // is skipped.
                if (attackInstance.IsLimitedUse && attackInstance.CurrentNumberOfUses < attackInstance.MaxNumberOfUses && attackInstance != AttackInstance)
                {
                    if (fullyRestoreUses)
                    {
                        attackInstance.CurrentNumberOfUses = attackInstance.MaxNumberOfUses;
                    }
                    else
                    {
                        // In partial mode, an attack at 1 of 3 uses goes to 2 with the default
                        // usesToRestore of 1.
                        attackInstance.CurrentNumberOfUses += usesToRestore;
                    }

                }
            }
        }
    }
}
