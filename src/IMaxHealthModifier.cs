/// <summary>
/// Adjusts a creature's maximum health through the ref integer.
/// </summary>
public interface IMaxHealthModifier
{
    void ModifyMaxHealth(CreatureInstance creature, ref int maxHealth);
}
