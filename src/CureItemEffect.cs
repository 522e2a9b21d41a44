using System.Threading.Tasks;

public class CureItemEffect : AbstractItemEffect
{
    public int DamageAmount = 1;
    
    protected override async Task<bool> OnUseItem()
    {
        var negativeTokens = Target.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
        if (negativeTokens.Count == 0)
        {
            return false;
        }
        // remove all negative tokens
        // Note: we can await here because it's not animated to put away instantly!
        foreach (var token in negativeTokens)
        {
            await EffectsAPI.RemoveTokenScriptableObject(Target, token.TokenData);
        }

        return true;
    }
}
