/*
 * Deals 1 damage to its own owner, without an attack animation, at every turn end.
 */
using System.Threading.Tasks;

public class FlimsyTalentEffect : AbstractTalentEffect
{
    protected override async Task OnEndTurn()
    {
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(TalentOwner, 1);
    }
}
