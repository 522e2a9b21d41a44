/*
 * Draws one card each time the owner kills a target.
 */
using System.Threading.Tasks;

public class ScavengerTalentEffect : AbstractTalentEffect
{
    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature,
        DamageContext damageContext)
    {
        await EffectsAPI.DrawCard(1);
    }
}
