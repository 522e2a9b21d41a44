/// <summary>
/// Carries one damage event: its victim, amount and source, plus outcome flags. Once CancelDamage
/// is called the context stays cancelled and keeps the canceller, since nothing resets it. The copy
/// constructor takes only victim, amount and source, so a copy starts uncancelled with both display
/// flags false.
/// </summary>
public class DamageContext
{
    public CreatureInstance victim;
    public int damageValue;
    public IEffectSource damageSource;
    
    private bool hasBeenCancelledByEffect = false;
    public bool HasBeenCancelled => hasBeenCancelledByEffect;
    
    private IEffectSource cancellationSource;
    public IEffectSource CancellationSource => cancellationSource;
    
    public bool HideDamageNumber { get; set; } = false;
    public bool VictimWasKilled { get; set; } = false;
    
    public DamageContext(CreatureInstance victim, int damageValue, IEffectSource damageSource)
    {
        this.victim = victim;
        this.damageValue = damageValue;
        this.damageSource = damageSource;
    }
    
    public DamageContext(DamageContext other)
    {
        this.victim = other.victim;
        this.damageValue = other.damageValue;
        this.damageSource = other.damageSource;
    }

    public void CancelDamage(IEffectSource source)
    {
        hasBeenCancelledByEffect = true;
        cancellationSource = source;
    }
}
