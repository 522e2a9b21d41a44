/*
 * After this attack damages a creature, adds a token whose amount equals the damage dealt, to
 * either the attacker or the target.
 */
using System.Threading.Tasks;

public class ApplyTokenBasedOnDamageDealtAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfx;
    public TokenScriptableObject token;
    public int numberOfTurns = 1;
    public bool limitedTurns;


    public TargetType targetType;

    public enum TargetType
    {
        AttackOwner,
        EnemyTarget
    }

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Only a positive hit from this attack counts; a 6-damage hit gives 6 stacks.
        if (damageContext.damageSource == AttackInstance && damageContext.damageValue > 0)
        {
            EffectsAPI.PlayVfx(vfx, AttackOwner, Target);
            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

            // Without limitedTurns, NumberOfTurnsLeft keeps its default.
            if (limitedTurns)
            {
                tokenSettings.NumberOfTurnsLeft = numberOfTurns;
            }

            tokenSettings.Amount = damageContext.damageValue;
            // The enemy choice uses the creature in the selected target slot, not the damaged
            // victim from the context.
            await EffectsAPI.AddToken(targetType == TargetType.AttackOwner ? AttackOwner : Target, token,
                tokenSettings);
        }
    }
}
