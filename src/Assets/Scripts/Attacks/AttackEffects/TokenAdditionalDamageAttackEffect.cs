/*
 * Adds to this move's damage the total Amount of a chosen token type on the owner; stacks of 1 and
 * 2 add 3, and none adds nothing.
 */
using System.Linq;
using Cysharp.Threading.Tasks;

public class TokenAdditionalDamageAttackEffect : AbstractAttackEffect
{
	public TokenScriptableObject tokenToCheckForAdditionalDamage;

	protected override void ModifyThisAttackDamage(StatModifier statModifier)
	{
        var additionalDamage = AttackOwner.TokenInstances
            .Where(x => x.TokenData == tokenToCheckForAdditionalDamage)
            .Aggregate(0, (acc, token) => acc + token.Amount);

        if (additionalDamage > 0)
        {
			statModifier.Add(additionalDamage);
        }
	}
}
