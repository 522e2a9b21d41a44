/// <summary>
/// Raises the priority of each of the owner's attacks by attackPriority, which is 1 by default.
/// </summary>
public class WindOfChangeTokenEffect : AbstractTokenEffect, IAttackPriorityModifier
{
    public int attackPriority = 1;

    public void ModifyPriority(AttackInstance attack, ref int priority)
    {   
        if (attack.Owner == TokenOwner) priority += attackPriority;
    }
}
