/*
 * Edits a creature's token list through ref, with a Priority value.
 */
using System.Collections.Generic;

public interface ITokenModifier
{
    int Priority { get; }
    void ModifyTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances);
}
