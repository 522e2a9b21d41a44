/*
 * Removes every visible, non-situational token from the owner and heals it by the sum of their
 * amounts, so tokens of 2 and 3 heal 5. With no such token, no heal call is made.
 */
using System.Threading.Tasks;

public class ConvertTokenIntoHealthAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        int healthToRegain = 0;
        await PlayStatusAttackAnimation();
        foreach (TokenInstance token in AttackOwner.TokenInstances)
        {
            if (!token.IsSituational && !token.IsInvisible)
            {
                await EffectsAPI.RemoveTokenInstance(AttackOwner, token);
                healthToRegain += token.Amount;
            }
        }

        if (healthToRegain > 0)
        {
            await EffectsAPI.HealCreature(AttackOwner, healthToRegain);
        }
    }
}
