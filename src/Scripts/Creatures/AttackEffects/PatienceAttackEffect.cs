/// <summary>
/// Adds additionalDamage to this attack's damage while the owner's Speed is exactly 0. For example,
/// 3 extra damage by default.
/// </summary>
public class PatienceAttackEffect : AbstractAttackEffect, IBeforeAttackTrigger
{
    public int additionalDamage = 3;
    protected override void ModifyThisAttackDamage(StatModifier statModifier)
    {
        if (AttackOwner.Speed == 0)
        {
            statModifier.Add(additionalDamage);
        }
    }
}
