/*
 * Uses the base attack only when the computed damage is above zero, otherwise plays the status
 * animation, then draws numberOfCardsToDraw cards.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DrawCardAttackEffect : AbstractAttackEffect
{
    public int numberOfCardsToDraw = 1;
    protected override async Task OnUseAttack()
    {
        if (GetDamage() > 0)
        {
            await base.OnUseAttack();
        }
        else
        {
            await PlayStatusAttackAnimation(true);
        }
        await EffectsAPI.DrawCard(numberOfCardsToDraw);
    }
}
