/// <summary>
/// Passes the caller's blacklist straight to the base default selection.
/// </summary>
public class StandardAIController : AbstractAIController
{
    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {
        return base.GetAttackToUse(blacklistedMoves);
    }
}
