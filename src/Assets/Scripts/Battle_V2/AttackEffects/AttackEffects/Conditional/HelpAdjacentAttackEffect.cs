/*
 * After the status animation, handles each ally next to the owner: removes its negative token
 * types, optionally adds token with the configured amount and turn limit, and heals it by
 * HealAmount when that is positive. The owner itself is not included.
 */
using System.Threading.Tasks;
using UnityEngine;

public class HelpAdjacentAttackEffect : AbstractAttackEffect
{
    public int HealAmount = 5;
    public bool cureNegativeEffects = true;
    public bool applyToken;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public int amount = 1;
    public TokenScriptableObject token;
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        
        var allies = EffectsAPI.GetCreatureAllies(AttackOwner);

        // Keeps only the allies that EffectsAPI.AreCreaturesAdjacent reports as next to the owner.
        allies = allies.FindAll(ally => EffectsAPI.AreCreaturesAdjacent(AttackOwner, ally));

        var settings = new TokenInstance.TokenSettings();

        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }

        settings.Amount = amount;
        
        foreach (var creature in allies)
        {
            // Removal is done per token type through each token's TokenData.
            var negativeTokens = creature.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);
            
            foreach (var token in negativeTokens)
            {
                await EffectsAPI.RemoveTokenScriptableObject(creature, token.TokenData);
            }

            if (applyToken)
            {
                await EffectsAPI.AddToken(creature, this.token, settings);
            }

            // Healing happens after the token changes for the same creature.
            if (HealAmount > 0)
            {
                await EffectsAPI.HealCreature(creature, HealAmount);
            }
        }
    }
}
