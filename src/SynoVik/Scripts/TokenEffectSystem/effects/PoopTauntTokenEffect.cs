/// <summary>
/// Adds damageBonus, 2 by default, to the owner's attacks whose AttackData is poopThrowAttack.
/// Other attacks are left as they are.
/// </summary>
public class PoopTauntTokenEffect : AbstractTokenEffect
{
    public AttackScriptableObject poopThrowAttack;
    public int damageBonus = 2; 

    protected override void ModifyOwnerAttackDamage(AttackInstance attack, StatModifier statModifier)
    {
        if (attack.AttackData == poopThrowAttack)
        {
            statModifier.Add(damageBonus);
        }
    }
}
