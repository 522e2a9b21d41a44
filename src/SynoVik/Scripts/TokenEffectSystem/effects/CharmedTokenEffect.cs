/// <summary>
/// Multiplies the owner's taming chance by chanceMultiplier, so 0.2 becomes 0.4 at the default of
/// 2.
/// </summary>
public class CharmedTokenEffect : AbstractTokenEffect, ITamingChanceModifier
{
    public float chanceMultiplier = 2;
    
    void ITamingChanceModifier.ModifyTamingChance(CreatureInstance creature, ref float tamingChance)
    {
        if (creature != TokenOwner) return;
       
        tamingChance *= chanceMultiplier;
    }
}
