/// <summary>
/// Holds one heal's target, amount, source and optional recovered hit points.
/// </summary>
public class HealContext
{
    public CreatureInstance target;
    public int healValue;
    public int? recoveredHpAfterHeal;
    public IEffectSource healingSource;
    public bool isBecauseOfTaming;
}
