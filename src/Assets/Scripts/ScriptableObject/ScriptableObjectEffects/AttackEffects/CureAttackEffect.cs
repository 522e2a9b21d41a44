/*
 * Heals and cleanses the owner and all its allies after one status animation. The heal, fullHeal
 * and dontRemoveNegativeTokens flags decide which parts apply to each creature.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class CureAttackEffect : AbstractAttackEffect
{
    public bool heal;
    public bool fullHeal;
    public int healAmount;
    public bool dontRemoveNegativeTokens;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> allies = EffectsAPI.GetCreatureAllies(AttackOwner);
        allies.Add(AttackOwner);

        await PlayStatusAttackAnimation();

        foreach (CreatureInstance ally in allies)
        {
            if (heal)
            {
                // fullHeal tops the creature up to MaxHealth, so 10 max and 4 current heals 6.
                // Otherwise the fixed healAmount is used.
                int healthToRecover = fullHeal ? ally.MaxHealth - ally.CurrentHealth : healAmount;
                await EffectsAPI.HealCreature(ally, healthToRecover);
            }

            if (!dontRemoveNegativeTokens)
            {
                // Negative tokens are removed through their token data, with one call per matching
                // instance.
                List<TokenInstance> negativeTokens = ally.TokenInstances.FindAll(token =>
                    token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative
                );
                foreach (TokenInstance token in negativeTokens)
                {
                    await EffectsAPI.RemoveTokenScriptableObject(ally, token.TokenData);
                }
            }
        }
    }
}
