/*
 * Performs the normal attack, then gives the owner speedBoost speed and one poopTauntToken, in
 * that order.
 */
using System.Threading.Tasks;
using UnityEngine;

public class PoopTauntAttackEffect : AbstractAttackEffect
{
    public int speedBoost = 1;
    public TokenScriptableObject poopTauntToken;
    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        await EffectsAPI.AddSpeedToken(AttackOwner, speedBoost);
        await EffectsAPI.AddToken(AttackOwner, poopTauntToken);
    }
}
