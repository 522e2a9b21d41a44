/// <summary>
/// Decides through ref whether a token stays after its creature retreats.
/// </summary>
public interface ITokenForceStayAfterRetreatModifier
{
    void ModifyForceStayAfterRetreat(TokenInstance token, ref bool forceStay);
}
