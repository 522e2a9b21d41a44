/// <summary>
/// Adjusts a token's amount through the ref integer.
/// </summary>
public interface ITokenAmountModifier
{
    void ModifyTokenAmount(TokenInstance token, ref int amount);
}
