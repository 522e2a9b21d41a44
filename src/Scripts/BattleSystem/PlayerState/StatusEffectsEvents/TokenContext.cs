/*
 * Describes a request to add or remove tokens on a creature, while TokenResult records which token
 * instances were actually added or removed, their summed amounts and a readable summary.
 */
using System.Collections.Generic;
using System.Linq;

public class TokenContext
{
    public enum TokenContextType
    {
        Add,
        /// <summary>
        /// An alias with the same value as Add, so the two compare equal and a switch cannot list
        /// both.
        /// </summary>
        GainedAStack = Add,
        Remove
    }

    public enum TokenType
    {
        Instance,
        ScriptableObject
    }

    public TokenContextType tokenContextType;
    public TokenType tokenType;
    public CreatureInstance target;
    public TokenInstance tokenInstance; // The instance of the token.
    public TokenScriptableObject tokenScriptableObject; // The token itself, which is the type of token we want to add or remove.
    public IEffectSource sourceThatAddedOrRemovedTheToken;
    public bool HasBeenCancelled;
    
    public TokenResult tokenResult = new TokenResult();
}

public class TokenResult
{
    public List<TokenInstance> TokensAdded => tokensAdded;
    public List<TokenInstance> TokensRemoved => tokensRemoved;
    
    /// <summary>
    /// Sums Amount over the added instances; amounts 2 and 3 give 5, and an empty list gives 0.
    /// </summary>
    public int AmountOfTokensAdded => tokensAdded.Aggregate(0, (acc, x) => acc + x.Amount);
    public int AmountOfTokensRemoved => tokensRemoved.Aggregate(0, (acc, x) => acc + x.Amount);
    
    /// <summary>
    /// False when both lists are empty or their amounts total zero.
    /// </summary>
    public bool HasTokenChangeBeenMade => AmountOfTokensAdded > 0 || AmountOfTokensRemoved > 0;

    List<TokenInstance> tokensAdded = new List<TokenInstance>();
    List<TokenInstance> tokensRemoved = new List<TokenInstance>();

    public override string ToString()
    {
        return $"Added {AmountOfTokensAdded}: {tokensAdded.Aggregate("", (acc, x) => acc + $"{x.TokenName} ({x.Amount})")} | Removed {AmountOfTokensRemoved}: {tokensRemoved.Aggregate("", (acc, x) => acc + x.TokenName)}";
    }
}
