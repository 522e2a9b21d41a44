/// <summary>
/// Adjusts an attack's damage by changing the given StatModifier.
/// </summary>
public interface IAttackDamageModifier
{
    void ModifyDamage(AttackInstance attack, StatModifier statModifier);
}
