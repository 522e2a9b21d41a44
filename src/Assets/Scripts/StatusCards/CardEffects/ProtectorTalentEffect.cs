/*
 * Holds only configuration data, a required danger level and a token list, with no hooks.
 */
using System.Collections.Generic;

public class ProtectorTalentEffect : AbstractTalentEffect
{
    public int dangerLevelRequired = 1;
    public List<TokenScriptableObject> tokens = new List<TokenScriptableObject>();
}
