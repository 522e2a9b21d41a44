/// <summary>
/// Adds one damage to its attack for each mutation the owner has, counting both attacks and talents
/// flagged IsFromMutation. One such attack and two such talents give +3.
/// </summary>
public class DealExtraDamageForEachMutationAttackEffect : AbstractAttackEffect
{
    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        int mutations = 0;

        foreach (AttackInstance attack in AttackOwner.AttackInstances)
        {
            if (attack.IsFromMutation)
            {
                mutations++;
            }
        }
        foreach (TalentInstance talent in AttackOwner.TalentInstances)
        {
            if (talent.IsFromMutation)
            {
                mutations++;
            }
        }

        statModifier.Add(mutations);
    }
}
