/*
 * Plays the status attack animation and does nothing else.
 */
using System.Threading.Tasks;

public class PleadingFaceAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);

    }
}
