public class TameContext
{
    public CreatureInstance tamedCreature;
    public IEffectSource tameSource;

    public TameContext(CreatureInstance tamedCreature, IEffectSource tameSource)
    {
        this.tamedCreature = tamedCreature;
        this.tameSource = tameSource;
    }

    /// <summary>
    /// TameSource could be an item or a creature. We want to be able to react to the item that was used to tame the creature, for example empty bait.
    /// </summary>
    /// <returns>Item that tamed the creature, or null if it wasn't an item.</returns>
    public ItemInstance TryGetTamingItem()
    {
        return tameSource as ItemInstance;
    }
}
