/*
 * Plays the status animation, then gives the owner and each of its allies a second copy of every
 * positive token they carry, skipping situational and invisible tokens. Each copy has the same
 * amount and remaining turns as the token it copies.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DoubleAlliesTokenEffect: AbstractAttackEffect
{
    public VfxDataScriptableObject vfx;
    
    protected override async Task OnUseAttack()
    {
        var allies = EffectsAPI.GetCreatureAllies(AttackOwner);
        // The owner is appended so it gets the same treatment as its allies.
        allies.Add(AttackOwner);

        await PlayStatusAttackAnimation(true);

        foreach (var ally in allies)
        {
            EffectsAPI.PlayVfx(vfx, ally);
            
            var tokensToDouble = ally.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Positive);
            tokensToDouble.RemoveAll(token => token.IsSituational || token.IsInvisible);
            
            foreach (var token in tokensToDouble)
            {
                // Both values are read before AddToken runs, so each copy uses the token's values
                // from before this effect.
                var numberOfTurnsLeft = token.NumberOfTurnsLeft;
                var amount = token.Amount;
                var settings = new TokenInstance.TokenSettings()
                {
                    NumberOfTurnsLeft = numberOfTurnsLeft,
                    Amount = amount
                };
                
                await EffectsAPI.AddToken(ally, token.TokenData, settings);
            }
        }
    }
}
