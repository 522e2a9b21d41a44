/// <summary>
/// Adjusts a creature's speed through the ref integer.
/// </summary>
public interface ISpeedModifier
{
    void ModifySpeed(CreatureInstance creature, ref int speed);
}
