/*
 * Damages the attack's target through DamageTarget and does nothing else.
 */
using System.Threading.Tasks;

public class StandardAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await DamageTarget();
    }
}
