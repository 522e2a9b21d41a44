/// <summary>
/// Adjusts a creature's taming chance through the ref float.
/// </summary>
public interface ITamingChanceModifier
{
    void ModifyTamingChance(CreatureInstance creature, ref float tamingChance);
}
