// The discovery states of a creature by the names the end-of-run panel reads; the states are BestiaryCreatureProfile's
public static class CreatureDiscoveryStatusManager
{
    public static class Status
    {
        // Never seen nor tamed: the bestiary hides it
        public const BestiaryCreatureProfile.DiscoveryStatus Hidden = BestiaryCreatureProfile.DiscoveryStatus.Undiscovered;
    }
}
