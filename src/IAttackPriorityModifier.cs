/// <summary>
/// Adjusts an attack's priority through the ref integer.
/// </summary>
public interface IAttackPriorityModifier
{
    void ModifyPriority(AttackInstance attack, ref int priority);
}
